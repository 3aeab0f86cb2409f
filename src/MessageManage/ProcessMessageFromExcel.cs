/*
 * Turns an uploaded Excel sheet into a deduplicated table of messages. The sheet's second column
 * holds each message, and bracketed placeholders in it are filled from the other columns with
 * matching names. ProcessMessage loads the file from a fixed upload folder and checks that it has
 * rows and at least two columns. It deletes the file only after those checks pass, then runs the
 * placeholder replacement and the deduplication in that order.
 */
using System;
using COSystemLib.Tools;
using System.Linq;
using System.Data;
using System.IO;
using System.Web ;
using System.Collections;

namespace  MessageLib
{
   public class ProcessMessageFromExcel
    {
        public ProcessMessageFromExcel(){}


        /// <summary>
        /// 加载Excel文件，指定内容数据
        /// </summary>
        /// <param name="FilePath">站点物理路径</param>
        /// <param name="FileName">文件名</param>
        public DataTable ProcessMessage(String FilePath, String FileName)
        {
            // This is a case-sensitive substring test, so it accepts both .xls and .xlsx and any
            // name that contains "xls".
            if (FileName.IndexOf("xls") == -1)
            {
                throw new Exception("上传文件不符合接口规范！");
            }
            String path=Path.Combine(FilePath, "Upload", "CrmManagement", "MemberManagement", FileName);
            DataTable dt = new  Excel().Load(path, "");
            if (dt.Rows.Count == 0)
            {
                throw new Exception("上传文件没有发送数据！");
            }

            if (dt.Columns.Count < 2)
            {
                throw new Exception("上传文件不符合接口规范！");
            }

            // If a check above throws, execution never reaches this line, so the file is kept.
            File.Delete(path);
            dt = Distinct(ReplaceMessage(dt));
            return dt;
        }


        /// <summary>
        /// For example, a row with Name="Tom" and a message "Hi [Name]" becomes "Hi Tom".
        /// Placeholders with no matching column stay as written, and a message with no brackets is
        /// skipped.
        /// </summary>
        public DataTable ReplaceMessage(DataTable dt)
        {
            foreach (DataRow dr in dt.Rows)
            {
                String Message = dr[1].ToString();          //短信内容
                ArrayList array = GetItemList(Message);
                if (array.Count == 0)
                {
                    continue;
                }
                else
                {
                    foreach (String Item in array)
                    {
                        if (dt.Columns.IndexOf(Item) != -1)
                        {
                            Message = Message.Replace("[" + Item + "]", dr[Item].ToString());
                        }
                    }
                    // Writes the message back only when it changed. AcceptChanges then marks every
                    // row as unchanged.
                    if (!Message.Equals(dr[1].ToString()))
                    {
                        dr[1] = Message;
                    }

                }
            }
            dt.AcceptChanges();
            return dt;
        }
        /// <summary>
        /// Each later '[' resets the start, so "[a[b]" yields only "b". A ']' with no open bracket
        /// is ignored, "[]" yields an empty string, and duplicate names are all kept.
        /// </summary>
        private ArrayList GetItemList(String Message)
        {
            ArrayList array = new ArrayList();
            int Index = -1;
            for (int i = 0; i < Message.Length; i++)
            {
                char c = Message[i];
                if (c == '[')
                {
                    Index = i;
                }
                else if (c == ']')
                {
                    if (Index > -1)
                    {
                        array.Add(Message.Substring(Index + 1, i - Index - 1));
                        Index = -1;
                    }
                }
            }

            return array;
        }

        /// <summary>
        /// Distinct
        /// </summary>
        public static DataTable Distinct(DataTable source)
        {
            DataTable newdt = source.Clone();
            object[] AllValues = null;
            Hashtable ht = new Hashtable();
            newdt.BeginLoadData();
            foreach (DataRow dr in source.Rows)
            {
                // Rows are keyed by the hash of their values joined together, and only the first
                // row with each key is copied.
                int hcode = string.Concat(dr.ItemArray).GetHashCode();
                if (!ht.Contains(hcode))
                {
                    ht.Add(hcode, hcode);
                    AllValues = new object[source.Columns.Count];
                    Array.Copy(dr.ItemArray /*源数组*/, AllValues /*目标数组*/, source.Columns.Count /*复制长度*/);
                    // Passing true loads the row as already accepted.
                    newdt.LoadDataRow(AllValues, true);
                }
            }
            newdt.EndLoadData();
            return newdt;
        }
    }
}
