/*
 * Static holder for the settings read at startup and for the XmlHelper that owns the report data;
 * every form reaches them through these fields.
 */
using System.Windows.Forms;
using System.Data;
using HotKeyController;

namespace DailyReportApplication
{
	public class DailyReportApplicationContext
	{
		public static XmlHelper InfoHelper;
		public static Keys ShowHotKey;
		public static HotKey.HotKeyModifiers ShowHotKeyModifier;
		public static Keys HideHotKey;
		public static HotKey.HotKeyModifiers HideHotKeyModifier;
		public static bool UserTrayBar;
		public static DataTable FieldTable
		{
			get
			{
				// InfoHelper stays null until SetDailyReportApplicationContext runs, so reading
				// FieldTable before startup has set it gives null.
				if (InfoHelper != null)
				{
					return InfoHelper.GetFieldTable();
				}
				return null;
			}
		}
		
		public static void SetDailyReportApplicationContext(string fileName, string fieldItem, string fieldInfo, int uniqueColumnIndex)
		{
			InfoHelper = new XmlHelper(fileName, fieldItem, fieldInfo, uniqueColumnIndex);
		}
	}
}
