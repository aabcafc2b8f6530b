/*
 * Lists validation errors and lets the user edit the offending property values in place.
 * PropertyException entries whose property belongs to a substance come first, grouped under each
 * substance's name. All other errors are grouped by the building, composite loading or outdoor
 * installation above their source object. Errors under buildings and composite loadings are split
 * further by room or composite loading. Before any UI is built, the current value of each distinct
 * failing property is snapshotted, and OK compares against that snapshot.
 */
using telrara.Buses;
using telrara.Controls.PropertyEditors;
using telrara.Exceptions;
using telrara.Objects;
using telrara.Views;
using categories.Exceptions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace categories.Controls.Dialogs
{
	/// <summary>
	/// Логика взаимодействия для ExceptionsDialog.xaml
	/// </summary>
	public partial class ExceptionsDialog : Window
	{
		/// <summary>
		/// Value of each property from a PropertyException as it was when the dialog opened.
		/// </summary>
		private Dictionary<IProperty, object> _storedValues;

		public ExceptionsDialog(IEnumerable<Exception> exceptions)
		{
			InitializeComponent();
			Resources["UIScale"] = ConfigBus.UIScale;
			Owner = ParameterBus.getParameter<Window>("MainWindow");
			imgIcon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
				SystemIcons.Exclamation.Handle,
				Int32Rect.Empty,
				BitmapSizeOptions.FromEmptyOptions());
			ShowExceptions(exceptions);
		}

		/// <summary>
		/// A switch takes the first matching arm, so an exception that is both kinds reports its
		/// property's linked object; any other exception yields null.
		/// </summary>
		private static IObject GetSourceObjectOfException(Exception e) => e switch
		{
			PropertyException propertyException => propertyException.Property.LinkedObject,
			ICategoriesException categoriesException => categoriesException.SourceObject,
			_ => null
		};

		/// <summary>
		/// Tries getObject for a building, then a composite loading, then an outdoor installation,
		/// and keeps the first non-null result; a null object gives null.
		/// </summary>
		private static IObject GetRootOfSourceObject(IObject obj) => 
			obj?.getObject<BaseClasses.IBuilding>() ??
			obj?.getObject<BaseClasses.ICompositeLoading>() ??
			obj?.getObject<BaseClasses.IOutdoorInstallation>();

		private void ShowExceptions(IEnumerable<Exception> exceptions)
		{
			// Distinct is needed because ToDictionary throws on a duplicate key when one property
			// fails in several exceptions.
			_storedValues = exceptions.OfType<PropertyException>().Select(x => x.Property).Distinct().ToDictionary(x => x, x => x.getValueAsObject());
			// Without stpProperties nothing is displayed, but the snapshot is already taken, so OK
			// still works.
			if (categoryPanel.FindName("stpProperties") is not StackPanel stpProperties)
				return;
			if (categoryPanel.FindName("border") is Border border)
				border.BorderThickness = new Thickness(0);
			// Ошибки, принадлежащие веществам, выводятся по веществам
			var errorsRelatedToSubstances = exceptions.OfType<PropertyException>().Select(x => x.Property).Distinct().Where(x => x.LinkedObject is BaseClasses.ISubstance);
			if(errorsRelatedToSubstances.Any())
			{
				stpProperties.Children.Add(new Label
				{
					Content = "Недостаточно данных о свойствах веществ и материалов:",
					FontWeight = System.Windows.FontWeights.Bold
				});
				// One group per linked substance, ordered by ObviousName.
				var substances = errorsRelatedToSubstances.GroupBy(x => x.LinkedObject as BaseClasses.ISubstance).OrderBy(x => x.Key.ObviousName);
				var stackOfSubstances = new StackPanel();
				foreach (var substance in substances)
				{
					stpProperties.Children.Add(new Label
					{
						Content = substance.Key.ObviousName
					});
					foreach (var error in substance)
					{
						var propertyEditor = new telrara.Controls.PropertyEditor
						{
							LinkedProperty = error
						};
						categoryPanel.addPropertyEditor(propertyEditor);
					}
					stpProperties.Children.Add(new Separator());
				}
				stpProperties.Children.Add(stackOfSubstances);
			}
			// Все остальные ошибки, принадлежащие помимо веществ (здания, основаня и пр.)
			var errorsRelatedToOthers = exceptions.Where(x => !(GetSourceObjectOfException(x) is BaseClasses.ISubstance));
			var errorsGroups = errorsRelatedToOthers.GroupBy(x =>
			{
				var obj = GetSourceObjectOfException(x);
				return GetRootOfSourceObject(obj);
			});
			if (errorsGroups.Any())
			{
				// Если ранее были выведены ошибки, принадлежащие веществам, то следует сделать подзаголовок относительно остальных ошибок
				if (errorsRelatedToSubstances.Any())
					stpProperties.Children.Add(new Label
					{
						Content = "Другие ошибки:",
						FontWeight = System.Windows.FontWeights.Bold
					});
				foreach (var group in errorsGroups)
				{
					var rootObject = group.Key;
					stpProperties.Children.Add(new Label
					{
						Content = rootObject?.Name
					});
					// Errors whose source is the root object itself are shown directly under its
					// label.
					var topLevelErrors = group.Where(x => GetSourceObjectOfException(x) == rootObject);
					foreach (var error in topLevelErrors)
					{
						stpProperties.Children.Add(new Label
						{
							Content = error.Message
						});
						if (error is PropertyException propertyException)
						{
							// The editor is linked to the property only when it implements
							// IPropertyEditor, but it is added to the panel either way.
							var layoutRef = CPropertyView.GetPropertyEditor(propertyException.Property);
							if(layoutRef is IPropertyEditor editor)
								editor.LinkedProperty = propertyException.Property;
							categoryPanel.addPropertyEditor(layoutRef);
						}
					}
					stpProperties.Children.Add(new Separator());
					// Only buildings and composite loadings get nested sections; an outdoor
					// installation shows only its top-level errors.
					if (rootObject is BaseClasses.IBuilding || rootObject is BaseClasses.ICompositeLoading)
					{
						// The remaining errors are keyed by the room above the source, or by the
						// composite loading when there is no room.
						var nestedGroups = group.Except(topLevelErrors).GroupBy(x => 
						{
							var obj = GetSourceObjectOfException(x);
							var room = (obj.getObject<BaseClasses.IRoom>() as IObject) ?? obj.getObject<BaseClasses.ICompositeLoading>();
							return room;
						});
						foreach (var nestedGroup in nestedGroups)
						{
							stpProperties.Children.Add(new Label
							{
								Content = nestedGroup.Key.Name
							});
							foreach (var error in nestedGroup)
							{
								stpProperties.Children.Add(new Label
								{
									Content = error.Message
								});
								if (error is PropertyException propertyException)
								{
									var layoutRef = CPropertyView.GetPropertyEditor(propertyException.Property);
									if (layoutRef is IPropertyEditor editor)
										editor.LinkedProperty = propertyException.Property;
									categoryPanel.addPropertyEditor(layoutRef);
								}
							}
							stpProperties.Children.Add(new Separator());
						}
					}
				}
			}
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				Close();
		}

		/// <summary>
		/// Setting DialogResult closes a window shown with ShowDialog. The result is true only if
		/// some snapshotted property now holds a value that is not Equals to the stored one.
		/// Example: with nothing edited, every pair matches and the result is false.
		/// </summary>
		private void BtnOk_Click(object sender, RoutedEventArgs e) =>
			DialogResult = _storedValues.Any(kv => !Equals(kv.Key.getValueAsObject(), kv.Value));
	}
}
