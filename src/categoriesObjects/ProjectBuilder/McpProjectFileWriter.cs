/*
 * Builds an object model from a finished room and saves it as a package file with three parts.
 * BuildModel creates the building, substance manager and project settings, and moves the
 * substances of single-substance loadings under the manager. It then hangs the room under the
 * building and registers the placements, loadings and loading children. Write saves the objects
 * part first through saveToNewPackage, then adds the data and manifest parts through
 * saveToPackageReplaceExisting, so this order must be kept.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using telrara.Data;
using telrara.Model;
using telrara.Objects;
using telrara.Project;
using categories.Objects;

namespace categories.ProjectBuilder;

/// <summary>
/// Запись готовой модели помещения в файл проекта — пакет с частями
/// <c>/objects.xml</c> (объекты модели), <c>/data.csv</c> (таблица данных проекта, пустая)
/// и <c>/manifest.txt</c> (версия программы).
/// </summary>
public static class McpProjectFileWriter
{
	public static void Write( CRoom room, string fileName )
	{
		var model = BuildModel( room );
		var packageManager = new ProjectPackageManager();

		using ( var objects = new MemoryStream() )
		{
			var serializer = new XmlObjectListSerializer();
			serializer.serialize( model.getAllObjects(), objects, null );
			packageManager.saveToNewPackage( fileName, "/objects.xml", objects );
		}

		using ( var data = new MemoryStream() )
		{
			var serializer = new CSVDataSerializer();
			// An empty dictionary gives a data.csv part with no records.
			serializer.serialize( new Dictionary<string, List<IDataRecord>>(), data );
			packageManager.saveToPackageReplaceExisting( fileName, "/data.csv", data );
		}

		using ( var manifest = new MemoryStream() )
		using ( var writer = new StreamWriter( manifest ) )
		{
			foreach ( var info in GetProjectInfo() )
				writer.WriteLine( info.Key + " = " + info.Value );

			// Flush moves the StreamWriter buffer into the MemoryStream before saving, and without
			// it the manifest part could be empty or cut short.
			writer.Flush();
			packageManager.saveToPackageReplaceExisting( fileName, "/manifest.txt", manifest );
		}
	}

	/// <summary>
	/// Помещение вкладывается в здание, вещества однокомпонентных горючих нагрузок — в менеджер веществ.
	/// </summary>
	private static CModel BuildModel( CRoom room )
	{
		var model = new CModel();

		var building = new CBuilding();
		building.initialize();
		model.addObject( building, true );

		var substanceManager = new CSubstanceManager();
		substanceManager.initialize();
		model.addObject( substanceManager, true );

		var settings = new CProjectSettings();
		settings.initialize();
		model.addObject( settings, true );

		// Каждое вещество переносится в менеджер веществ один раз.
		var orphans = new HashSet<IObject>();

		foreach ( var placement in room.getChildsCast<CPlacement>() )
		{
			foreach ( var singleLoading in placement.getChildsCast<CSingleSubstanceLoading>() )
			{
				var substance = (IObject)singleLoading.Substance;

				// Loadings without a substance are skipped. HashSet.Add returns false for a
				// substance already moved, so a substance shared by several loadings is added
				// once.
				if ( substance is null || !orphans.Add( substance ) )
					continue;

				substance.setParent( substanceManager );
				model.addObject( substance, false );
			}
		}

		room.setParent( building );
		model.addObject( room, false );

		foreach ( var placement in room.getChildsCast<CPlacement>() )
		{
			model.addObject( placement, false );

			foreach ( var loading in placement.getChildsCast<CLoading>() )
			{
				model.addObject( loading, false );

				foreach ( var child in loading.getChildsCast<IObject>() )
					model.addObject( child, string.IsNullOrWhiteSpace( child.getName() ) );
			}
		}

		return model;
	}

	/// <summary>
	/// Версия программы по <c>FileVersionInfo</c> исполняемой сборки.
	/// </summary>
	private static Dictionary<string, string> GetProjectInfo()
	{
		var fileVersion = FileVersionInfo.GetVersionInfo( Assembly.GetExecutingAssembly().Location );

		// The minor part is padded to two digits, so file version 1.5.12 gives 1.05.12 and 1.12.3
		// stays 1.12.3.
		var minor = fileVersion.FileMinorPart < 10 ? "0" + fileVersion.FileMinorPart : fileVersion.FileMinorPart.ToString();
		var version = string.Format( "{0}.{1}.{2}", fileVersion.FileMajorPart, minor, fileVersion.FileBuildPart );

		return new Dictionary<string, string>
		{
			["ProgramVersion"] = version,
			["MinProgramVersion"] = "1.00",
			["MaxProgramVersion"] = "0.00"
		};
	}
}
