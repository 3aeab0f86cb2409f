/*
 * Holds salon, plan, content type, message content, template, file and batch values as plain
 * string properties, with no validation or other logic.
 */
namespace MessageLib.MessageTemplate
{
    public class MessageGenerateInfo
    {
        /// <summary>
        /// Every backing field starts as string.Empty, so a property that was never set reads as ""
        /// rather than null.
        /// </summary>
        string sSalonID = string.Empty;
        string sPlanID = string.Empty;
        string sContentType = string.Empty;
        string sMessageContent = string.Empty;
        string sTemplateID = string.Empty;
        
        string sMessageFile = string.Empty;

        string sBatchID = string.Empty;

         public MessageGenerateInfo()
        {
        }
        public string SalonID
        {
            get { return sSalonID; }
            set { sSalonID = value; }
        }
        public string PlanID
        {
            get { return sPlanID; }
            set { sPlanID = value; }
        }
        //内容类型
        public string ContentType
        {
            get { return sContentType; }
            set { sContentType = value; }
        }
        //存在信息表里的内容
        public string MessageContent
        {
            get { return sMessageContent; }
            set { sMessageContent = value; }
        }
        //模板ID
        public string TemplateID
        {
            get { return sTemplateID; }
            set { sTemplateID = value; }
        }
        //表内容文件
        
        public string MessageFile
        {
            get { return sMessageFile; }
            set { sMessageFile = value; }
        }
        //批次ID
        public string BatchID
        {
            get { return sBatchID; }
            set { sBatchID = value; }
        }
    }
}
