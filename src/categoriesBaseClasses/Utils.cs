/*
 * Collects static helpers for the categories code. They create objects through a message-bus
 * query, pass interpolation on to CalcHelperDLL, draw a category badge image and locate report
 * template files in user data. The two template getters copy the supplied file into the user
 * Styles folder on first use, and the restore methods then overwrite that copy with the supplied
 * file again.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using telrara.Helpers;
using telrara.Objects;
using Image = System.Drawing.Image;

namespace categories
{
	public class Utils
	{
		private static readonly object createObjectLocker = new object();

		/// <summary>
		/// The lock serializes all creations. Query 1 asks the bus for an instance of className,
		/// and the method returns null if none comes back. Parent and name are set while change
		/// notification is switched off, and notification is switched back on afterwards.
		/// </summary>
		public static IObject CreateObject(string className, IObject parent = null, string objectName = null)
		{
			lock (createObjectLocker)
			{
				var query = new CQuery(1, "ClassName", className);
				MessageBus.sendQuery(query);
				var obj = query.getParameter<IObject>("Object");
				if (obj != null)
				{
					obj.IsChangeNotificationEnabled = false;
					obj.setParent(parent);
					if (!string.IsNullOrEmpty(objectName))
						obj.setName(objectName);
					obj.IsChangeNotificationEnabled = true;
				}

				return obj;
			}
		}


		public static double interpolate(double x, double x1, double x2, double y1, double y2)
		{
			double result = CalcHelperDLL.interpolate(x, x1, x2, y1, y2);
			return result;
		}

		/// <summary>
		/// Passes both arrays with their own lengths, so X and Y are not checked against each other
		/// here.
		/// </summary>
		public static double interpolate(double[] X, double[] Y, double x)
		{
			double result = CalcHelperDLL.interpolateArray(X, X.Length, Y, Y.Length, x);
			return result;
		}

		/// <summary>
		/// Draws a 90 by 75 yellow triangle with a 3-pixel black outline. The category text is
		/// centred horizontally at y 25 and classPUE at y 45, both in 18-point Verdana.
		/// </summary>
		public static Image CreateCategoryImage(string category, string classPUE)
		{
			int wWidth = 90;
			int wHeight = 75;

			DrawingVisual drawingVisual = new DrawingVisual();

			using (DrawingContext drawingContext = drawingVisual.RenderOpen())
			{
				Point Point1 = new Point(0, wHeight);
				Point Point2 = new Point(wWidth / 2, 0);
				Point Point3 = new Point(wWidth, wHeight);

				StreamGeometry geometry = new StreamGeometry();
				using (StreamGeometryContext geometryCtx = geometry.Open())
				{
					geometryCtx.BeginFigure(Point1, isFilled: true, isClosed: true);
					PointCollection polyLinePoints = new PointCollection { Point2, Point3 };
					geometryCtx.PolyLineTo(polyLinePoints, isStroked: true, isSmoothJoin: true);
				}

				geometry.Freeze();
				drawingContext.DrawGeometry(Brushes.Yellow, new Pen(Brushes.Black, 3), geometry);

				FormattedText text = new FormattedText(
					category,
					CultureInfo.GetCultureInfo("ru-ru"),
					FlowDirection.LeftToRight,
					new Typeface("Verdana"),
					18,
					Brushes.Black);
				drawingContext.DrawText(text, new Point((wWidth - text.Width) / 2, 25));

				text = new FormattedText(
					classPUE,
					CultureInfo.GetCultureInfo("ru-ru"),
					FlowDirection.LeftToRight,
					new Typeface("Verdana"),
					18,
					Brushes.Black);
				drawingContext.DrawText(text, new Point((wWidth - text.Width) / 2, 45));
			}

			// Scaling by 0.7 gives a 63 by 52 bitmap: 90 * 0.7 = 63, and 75 * 0.7 = 52.5, which
			// the int cast truncates to 52.
			double scale = 0.7;

			// Apply transform.
			var containerVisualStyle = new ContainerVisual();
			containerVisualStyle.Transform = new ScaleTransform(scale, scale);
			containerVisualStyle.Children.Add(drawingVisual);

			// Resize container for new size.
			var bmp = new RenderTargetBitmap((int)(wWidth * scale), (int)(wHeight * scale), 96, 96, PixelFormats.Pbgra32);
			bmp.Render(containerVisualStyle);

			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bmp));
			// The stream is not disposed here; an image loaded with Image.FromStream needs its
			// stream to stay open while the image is in use.
			MemoryStream stream = new MemoryStream();
			encoder.Save(stream);
			stream.Position = 0;

			var returnImage = Image.FromStream(stream);

			return returnImage;
		}

		public static bool HasFolderWritePermission(string destDir) =>
			FileSystemHelper.HasFolderWritePermission(destDir);

		/// <summary>
		/// Any exception thrown while evaluating expression is swallowed and reported as true.
		/// </summary>
		public static bool ExpressionValueOrTrueIfException(Func<bool> expression)
		{
			try
			{
				return expression();
			}
			catch (Exception)
			{
				return true;
			}
		}

		static string GetSuppliedLatexFileName(string shortFileName)
		{
			string fromBaseDirectory = AppPaths.FromBaseDirectory("3rdparty",
				"LaTeX",
				shortFileName);

			return fromBaseDirectory;
		}

		/// <summary>
		/// Copies the supplied TitlePage.docx into user data only when no copy exists yet, so later
		/// edits to the user copy are kept.
		/// </summary>
		public static string GetTitlePageTemplateFilename()
		{
			var destFileName = AppPaths.FromUserData("Styles", "TitlePage.docx");
			if (!File.Exists(destFileName))
			{
				const string shortName = "TitlePage.docx";
				var srcFileName = GetSuppliedLatexFileName(shortName);

				File.Copy(srcFileName, destFileName);
			}

			return destFileName;
		}

		public static string GetReportStylesheetFilename()
		{
			var destFileName = AppPaths.FromUserData("Styles", "stylesheet.docx");
			if (!File.Exists(destFileName))
			{
				const string shortName = "stylesheet.docx";
				var srcFileName = GetSuppliedLatexFileName(shortName);

				File.Copy(srcFileName, destFileName);
			}

			return destFileName;
		}

		public static void RestoreDefaultTitlePageTemplate()
		{
			const string shortName = "TitlePage.docx";
			var srcFileName = GetSuppliedLatexFileName(shortName);

			// Calling GetTitlePageTemplateFilename first makes sure the user copy exists, and then
			// the supplied file overwrites it.
			File.Copy(srcFileName, GetTitlePageTemplateFilename(), true);
		}

		public static void RestoreDefaultReportStylesheet()
		{
			const string shortName = "stylesheet.docx";
			var srcFileName = GetSuppliedLatexFileName(shortName);
			File.Copy(srcFileName, GetReportStylesheetFilename(), true);
		}
	}
}
