// Stand-in for the maker's COSystemLib framework: loads an Excel sheet through ExcelDataReader.
using System;
using System.Data;
using System.IO;
using ExcelDataReader;

namespace COSystemLib.Tools
{
    public class Excel
    {
        /// <summary>The sheet named Sheet (the first when "") as a DataTable whose first row names the columns.</summary>
        public DataTable Load(string Path, string Sheet)
        {
            DataTable Dt = new DataTable();
            using (FileStream Stream = File.OpenRead(Path))
            using (IExcelDataReader Reader = ExcelReaderFactory.CreateReader(Stream))
            {
                while (Sheet.Length > 0 && Reader.Name != Sheet)
                    if (!Reader.NextResult())
                        throw new Exception("No sheet " + Sheet + " in " + Path);
                for (bool Header = true; Reader.Read(); Header = false)
                {
                    object[] Values = new object[Reader.FieldCount];
                    for (int I = 0; I < Values.Length; I++)
                        Values[I] = Reader.GetValue(I);
                    if (Header)
                        foreach (object Value in Values)
                            Dt.Columns.Add(Convert.ToString(Value));
                    else
                        Dt.Rows.Add(Values);
                }
            }
            return Dt;
        }
    }
}
