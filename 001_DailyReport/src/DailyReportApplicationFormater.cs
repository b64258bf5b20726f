/*
 * Builds the exported report and writes it out. A template read through its own XmlHelper has each
 * placeholder replaced by a value looked up in the shared field table, and the result is written
 * to a file and opened in Notepad. One lazily created instance is reused, and PrepareContext must
 * run before DoExport because DoExport writes only what PrepareContext produced.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Data;
using System.Diagnostics;

namespace DailyReportApplication
{
	public class DailyReportApplicationFormater
	{
		string exportFileName;
		string formaterContent;
		XmlHelper formaterHelper;

		static DailyReportApplicationFormater instanceFormater;

		private DailyReportApplicationFormater()
		{
			exportFileName = ConfigurationSettings.AppSettings["ExportFileName"];
			formaterHelper = new XmlHelper(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + ConfigurationSettings.AppSettings["FormaterFileName"], ConfigurationSettings.AppSettings["ReplaceItem"], ConfigurationSettings.AppSettings["ReplaceInfo"], 0);
		}

		public static void Export()
		{
			if (instanceFormater == null)
			{
				instanceFormater = new DailyReportApplicationFormater();
			}
			
			instanceFormater.PrepareContext();
			instanceFormater.DoExport();
		}

		private void DoExport()
		{
			// False means an existing export file is overwritten rather than appended to.
			StreamWriter writer = new StreamWriter(exportFileName, false, System.Text.Encoding.UTF8);
			writer.Write(formaterContent);
			writer.Flush();
			writer.Close();

			Process.Start("notepad.exe", exportFileName);
		}

		private void PrepareContext()
		{
			// The template is read afresh on each export, so replacements made by an earlier
			// export never carry over.
			formaterContent = (string)(formaterHelper.AppointedField(ConfigurationSettings.AppSettings["FormaterContent"])[0]);
			DailyReportApplicationContext.InfoHelper.WriteFieldTable();
			foreach (DataRow row in formaterHelper.GetFieldTable().Rows)
			{
				string placeHolder = (string)row["PlaceHolder"];
				string replaceContent = (string)row["ReplaceContent"];
				// ReplaceContent has the form RowName/ColumnName. For "Monday/Data", the row whose
				// Name is Monday is found, with single quotes doubled for the filter, and its Data
				// column is used. If no row matches, the [0] index throws, and the Export caller
				// reports that failure.
				DataRow dataRow = DailyReportApplicationContext.FieldTable.Select("Name = '" + replaceContent.Split('/')[0].Replace("'", "''") + "'")[0];
				replaceContent = (string)dataRow[replaceContent.Split('/')[1]];

				formaterContent = formaterContent.Replace(placeHolder, replaceContent);
			}
		}
	}
}
