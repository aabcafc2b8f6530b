/*
 * Extends the base main controller for the categories application with its own list of required
 * DLLs and its own model type. It also keeps the project's auto-save interval in line with
 * settings and folder permissions. The interval is computed at start-up and again on every message
 * 21 from the message bus.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using telrara.Buses;
using telrara.Controllers;
using telrara.Helpers;
using telrara.Model;
using categories.Model;

namespace categories
{
	public class CCategoriesMainController: CMainController
	{
		#region Constructors

		public CCategoriesMainController(Window mainWindow): base(mainWindow)
		{
			MessageBus.subscribeToMessage(21, (o)=> {UpdateAutoSave();});
		}
		#endregion


		#region CMainController methods implementation

		protected override void initialize(Window mainWindow)
		{
			// The names are appended before base.initialize runs, and the instrument controller is
			// published on the parameter bus only after that call returns.
			_need_dlls.AddRange(new List<string>() {
				"telraraBaseClasses.dll",
				"telraraBaseExecutors.dll",
				"telraraInstruments.dll",
				"categoriesBaseClasses.dll",
				"categoriesCharts.dll",
				"categoriesExecutors.dll",
				"categoriesInstruments.dll",
				"categoriesObjects.dll",
				"enigma_ide64.dll",
				"Nevron.Chart.dll",
				"Nevron.Chart.Wpf.dll",
				"Nevron.GraphicsGL.dll",
				"Nevron.Presentation.dll",
				"Nevron.System.dll",
				"NLog.dll",
				"Microsoft.Data.Sqlite.dll",
				"e_sqlite3.dll"
			});

			base.initialize(mainWindow);
			ParameterBus.setParameter("InstrumentController", _instrumentController);

			UpdateAutoSave();
		}

		public override IModel CreateModel()
		{
			return new CCategoriesModel();
		}

		#endregion

		/// <summary>
		/// The interval becomes 0 when the project file exists in a folder without write permission
		/// or when auto-save is off; otherwise it is the configured number of minutes, 10 by
		/// default. A missing or unset project file counts as writable.
		/// </summary>
		public void UpdateAutoSave()
		{
			var fnProjType = ParameterBus.getParameter<string>("ProjectFileName", string.Empty);
			var availableForSave = true;
			if (File.Exists(fnProjType))
			{
				availableForSave = FileSystemHelper.HasFolderWritePermission(new FileInfo(fnProjType).DirectoryName);
			}

			if (!availableForSave ||!ConfigBus.getParameter<bool>("IsAutoSaveEveryEnabled", true))
				_model.SetTimeAutoSaveProject(0);
			else
				_model.SetTimeAutoSaveProject(ConfigBus.getParameter<int>("AutoSaveEveryIntervalMinutes", 10));
		}
	}
}
