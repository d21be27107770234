/*
 * Wraps archive entries and splits text content into tab-separated rows; TxtContentModel.rowsList
 * creates RowsModel objects that split their line into columns whenever Column is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExportAccountBRAMEREX
{
    public class ZipFileModel
    {
        public string fileName = "";
        public string contentBase64 = "";
    }
    public class TxtContentModel
    {
        public List<RowsModel> rowsList
        {
            get
            {
                // Rebuilt on every read: content is split on '\n' and empty pieces are skipped, so
                // "a\tb\n\nc" gives two rows; a '\r' from CRLF stays at the end of each row.
                List<RowsModel> _rowsList = new List<RowsModel>();
                var list = content.Split('\n').ToList();
                list.ForEach(s =>
                {
                    if (!String.IsNullOrEmpty(s))
                    {
                        _rowsList.Add(new RowsModel() { row = s });
                    }
                });
                return _rowsList;
            }
        }
        public string fileName = "";
        public string content = "";
    }
    public class RowsModel
    {
        public string row;
        public string[] Column
        {
            get
            {
                return row.Split('\t');
            }
        }
    }
}
