/*
 * Loads an XML file and presents its records as a DataTable: nodes picked by one XPath define the
 * columns, and nodes picked by another supply the rows. The constructor must load the document,
 * build the columns and then fill the rows, in that order, because rows are filled by column
 * position. WriteFieldTable copies edited table values back into the matching nodes and saves the
 * file.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections;
namespace DailyReportApplication
{
    public class XmlHelper
    {
        private XmlDocument _document;
        private DataTable _fieldTable;
        private string _fileName;
        private string _fieldItem;
        private string _fieldInfo;
        /// <summary>
        /// A row is written back only when its value in this column equals the text of the record
        /// node of the same name.
        /// </summary>
        private int _uniqueColumnIndex;
        // 0 stand for the first field

        //the filename is the fileName of xml
        public XmlHelper(string fileName, string fieldItem, string fieldInfo, int uniqueColumnIndex)
        {
            if (fileName == null || fileName.Length == 0)
              throw new ArgumentNullException("fileName");
            if (fieldItem == null || fieldItem.Length == 0)
                throw new ArgumentNullException("fieldItem");
            if (fieldInfo == null || fieldInfo.Length == 0)
                throw new ArgumentNullException("fieldInfo");
            if (uniqueColumnIndex < 0) throw new ArgumentException("uniqueColumnIndex");

             _fileName = fileName;
             _fieldItem = fieldItem;
             _fieldInfo = fieldInfo;
             _uniqueColumnIndex = uniqueColumnIndex;
             _document = new XmlDocument();
            // With no resolver, external resources such as DTDs are not fetched while loading.
            _document.XmlResolver = null;
            _document.Load(_fileName);
             _fieldTable = null;
            InitializeFieldTable();
            FillFieldTable();
        }

        public DataTable GetFieldTable()
        {
            return _fieldTable;
        }

        public void WriteFieldTable()
        {
            for (int i = 0; i < _fieldTable.Rows.Count; i++)
            {
                WriteSingleField(i);
            }
            // Saving happens once, after every row has been copied into the document.
            _document.Save(_fileName);
        }

        internal void WriteSingleField(int index)
        {
            if (_fieldTable == null) return;
            if (_fieldTable.Rows.Count <= index) return;

            // The i-th key node is compared with the i-th row, so rows and records are paired by
            // position, not searched.
            XmlNodeList findXmlNodeList = _document.SelectNodes(_fieldInfo + '/' + _fieldTable.Columns[_uniqueColumnIndex].ColumnName);
            for (int i = 0; i < _fieldTable.Rows.Count; i++)
            {
                if (findXmlNodeList[i].InnerText == _fieldTable.Rows[i][_uniqueColumnIndex].ToString())
                {
                    foreach (XmlNode writeXmlNode in findXmlNodeList[i].ParentNode.ChildNodes)
                    {
                        // Every sibling element name must be a column name, or the row lookup
                        // throws.
                        writeXmlNode.InnerText = _fieldTable.Rows[i][writeXmlNode.Name].ToString();
                    }
                }
            }
        }


        /// <summary>
        /// Returns the inner text of each matching node in document order, or an empty list if none
        /// match.
        /// </summary>
        public ArrayList AppointedField(string fieldPath)
        {
            XmlNodeList appointedNode = _document.SelectNodes(fieldPath);
            ArrayList textList = new ArrayList();
            foreach (XmlNode appointed in appointedNode)
            {
                textList.Add(appointed.InnerText);
            }

            return textList;
        }

        private void InitializeFieldTable()
        {
            _fieldTable = new DataTable();
            XmlNodeList itemNode = _document.SelectNodes(_fieldItem);
            foreach (XmlNode item in itemNode)
            {
                // For example, an item whose children hold "Date" and "System.DateTime" adds a
                // DateTime column named Date.
                _fieldTable.Columns.Add(item.ChildNodes.Item(0).InnerText, System.Type.GetType(item.ChildNodes.Item(1).InnerText));
            }
        }

        private void FillFieldTable()
        {
            XmlNodeList fieldNode = _document.SelectNodes(_fieldInfo);
            foreach (XmlNode info in fieldNode)
            {
                DataRow newDataRow = _fieldTable.NewRow();
                for (int i = 0; i < info.ChildNodes.Count; i++)
                {
                    // Children fill columns by position, whatever their element names are.
                    newDataRow[i] = info.ChildNodes.Item(i).InnerText;
                }
                _fieldTable.Rows.Add(newDataRow);
            }
        }
    }
}
