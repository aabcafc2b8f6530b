/*
 * Represents a composite fire loading and builds LaTeX report text about what it contains and
 * where it is used. GetLatexTableOfLoadings walks the enabled child loadings recursively. It steps
 * through containers into the composites they link to and emits a nested table of names and
 * quantities. It then emits a summary table of the single-substance loadings, with quantities
 * multiplied along the container chain. LatexCode puts that table before a list of the top-level
 * containers that use this composite, found by climbing UsingContainers through parent composites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Common;
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;
using LaTeX;

namespace categories.Objects
{
    /// <summary>
    /// Составная горючая нагрузка
    /// </summary>
    internal class CCompositeLoading : CObject, ICompositeLoading
    {
        #region CObject
        public string ImageName => "CompositeLoading.png";
        public override string getDefaultName() => Resources.CompositeLoading;
        /// <summary>
        /// Uses the model's first composite-loading manager as the parent, and creates a new
        /// manager object only when the model has none.
        /// </summary>
        public override IObject castToParent(IObject obj)
        {
            IObject compositeLoadingManager = obj.Model.getFirstObject<ICompositeLoadingManager>();

            return compositeLoadingManager ?? Utils.CreateObject("CCompositeLoadingManager");
        }
        #endregion

        #region Methods
        public void Reset() { }

        /// <summary>
        /// rootQuantity multiplies every total in the summary; a container passes its own Quantity
        /// here. The nested table is built first because filling it also collects the entries that
        /// the summary table lists.
        /// </summary>
        public string GetLatexTableOfLoadings(int rootQuantity = 1)
        {
            // Columns are the nesting depth plus two. Example: a composite whose only enabled
            // child is a single-substance loading has depth 1, giving 3 columns.
            var colsCount = GetNestingDepth(this) + 2;

            if (colsCount == 2)
            {
                return string.Empty;
            }

            // The first column takes half the line width and the other columns share the remaining
            // half equally: with 3 columns each of the other two gets 0.5 / 2 = 0.25.
            var leftColWidth = 0.5 / (colsCount - 1);

            // A fixed culture keeps a dot as the decimal separator in the width, whatever the
            // system locale.
            var culture = new System.Globalization.CultureInfo("en-US");

            var tableFormat = "|l{0.5\\linewidth}|";
            var cFormat = "c{" + leftColWidth.ToString(culture) + "\\linewidth}|";
            tableFormat += string.Concat(Enumerable.Repeat(cFormat, colsCount - 1));

            var latexTableOfLoadings = new System.Text.StringBuilder();
            latexTableOfLoadings.AppendLine(@"Наименование и количество составной горючей нагрузки:");

            var relatedLoadingsCount = new List<Tuple<ISingleSubstanceLoading, int>>();
            System.Text.StringBuilder rowsBuilder;
            Stack<int> quantitiesStack;

            // Writes the rows of obj's descendants and then prepends obj's own row above them.
            // Returns the number of rows obj and its descendants produced, so the caller can size
            // its quantity multirow.
            int AddLoadingRows(IObject obj, int levelIndex, int quantity)
            {
                if (obj is null)
                {
                    return 0;
                }

                int maxLevel;

                switch (obj)
                {
                    case ICompositeLoading compositeLoading:
                        // Children are visited in descending comparer order and each one prepends
                        // its rows, so they end up in ascending order under the parent. Each child
                        // row shows a quantity of 1.
                        maxLevel = compositeLoading.getChildsCast<ILoading>().Where(x => x.IsEnabled).OrderByDescending(x => x, CategoriesObjectComparer.GetInstance()).Sum(x => AddLoadingRows(x, levelIndex + 1, 1));
                        break;

                    case ICompositeLoadingContainer compositeLoadingContainer:

                        // The container's quantity stays on the stack for the whole descent into
                        // its composite, so the stack holds the multipliers of the current path.
                        // The container emits no row of its own; it passes on the composite's row
                        // count.
                        quantitiesStack.Push(compositeLoadingContainer.Quantity);
                        maxLevel = AddLoadingRows(compositeLoadingContainer.CompositeLoading, levelIndex, compositeLoadingContainer.Quantity);
                        quantitiesStack.Pop();

                        return maxLevel;

                    default:
                        maxLevel = 0;
                        break;
                }

                // The name cell spans the columns left after indenting by levelIndex and reserving
                // the quantity cell. The quantity cell spans this row plus all descendant rows.
                var spanCols = colsCount - levelIndex - 1;
                var spanRows = maxLevel + 1;

                var name = obj.Name.ToLatexValidString();

                if (obj is ISingleSubstanceLoading singleSubstanceLoading)
                {
                    // The total is the product of the root quantity and every enclosing container
                    // quantity. Example: a root of 2 and one container of 3 give 6, shown as a
                    // suffix, while the row's own quantity cell still reads 1.
                    var enlargedQuantity = quantitiesStack.Aggregate(1, (acc, x) => acc * x);

                    if (enlargedQuantity > 1)
                    {
                        name += $" (итого: {enlargedQuantity})";
                    }

                    relatedLoadingsCount.Add(new Tuple<ISingleSubstanceLoading, int>(singleSubstanceLoading, enlargedQuantity));
                }
                else
                {
                    name += ":";
                }

                var row = CLatexTable.MulticolumnLeft(spanCols, name) + " & " + CLatexTable.MultirowTop(spanRows, quantity.ToString()) + " \\\\";

                rowsBuilder.Insert(0, row);

                return maxLevel + 1;
            }

            using (latexTableOfLoadings.NewTable("", tableFormat))
            {
                rowsBuilder = new System.Text.StringBuilder();
                // Seeding the stack with rootQuantity makes it a factor of every single-substance
                // total.
                quantitiesStack = new Stack<int>(new[] { rootQuantity });
                AddLoadingRows(this, 0, rootQuantity);
                latexTableOfLoadings.AppendLine(rowsBuilder.ToString());
            }

            // Counts nesting levels of enabled loadings. Stepping through a container into its
            // composite adds no level, and an empty composite still counts one level below itself.
            static int GetNestingDepth(IObject obj, int level = 0)
            {
                switch (obj)
                {
                    case ICompositeLoadingContainer container:
                        return GetNestingDepth(container.CompositeLoading, level);

                    case ICompositeLoading loading:
                        return loading.getChildsCast<ILoading>().Where(x => x.IsEnabled).Select(x => GetNestingDepth(x, level + 1)).DefaultIfEmpty(level + 1).Max();

                    default:
                        return level;
                }
            }

            latexTableOfLoadings.AppendLine(@"Итого в составе нагрузки:");

            // The same loading can be reached through several containers, so its entries are
            // merged by summing their quantities and then sorted with the category comparer.
            var sortedRelatedLoadingsCount = relatedLoadingsCount.GroupBy(x => x.Item1).Select(group => new Tuple<ISingleSubstanceLoading, int>(group.Key, group.Sum(x => x.Item2))).OrderBy(x => x.Item1, CategoriesObjectComparer.GetInstance()).ToList();
            var anyQuantityMoreThanOne = sortedRelatedLoadingsCount.Any(x => x.Item2 > 1);
            var anyExplosionLoading = sortedRelatedLoadingsCount.Any(x => x.Item1 is IExplosionLoading);
            var anyInGroupDp = sortedRelatedLoadingsCount.Any(x => x.Item1 is IExplosionLoading explosionLoading && explosionLoading.isInGroupDP);

            // The quantity and explosion-group columns appear only when some entry needs them. The
            // mass header gets an asterisk, matching the footnote, when any explosion loading is
            // present.
            var rowCells = new List<string> { telrara.Properties.Resources.Name, Resources.FireLoading };

            if (anyQuantityMoreThanOne)
            {
                rowCells.Add(Resources.Quantity);
            }

            rowCells.Add("Масса (объём)" + (anyExplosionLoading ? "*" : string.Empty));

            if (anyInGroupDp)
            {
                rowCells.Add(@"Количество при расчете суммарного давления взрыва");
            }

            using (var table = latexTableOfLoadings.NewTable("", rowCells.Count))
            {
                table.AddRow(rowCells);

                foreach (var (obj, quantity) in sortedRelatedLoadingsCount)
                {
                    IProperty volumeOrMass = null;

                    // Picks the volume or mass property by loading type, checking the class case
                    // before the interface cases. Loadings that match no case are skipped, and
                    // non-burnable ones fall through to a row holding only the name.
                    switch (obj)
                    {
                        case CLiquefiedGasLoading l:
                            volumeOrMass = l.getProperty(nameof(l.FullVolume));
                            break;

                        case IGasLoading l:
                            volumeOrMass = l.getProperty("V");
                            break;

                        case ILiquidLoading l:
                            volumeOrMass = l.getProperty(nameof(l.FullVolume));
                            break;

                        case IDustLoading l:
                            volumeOrMass = l.getProperty(nameof(l.FullMdust));
                            break;

                        case ISolidLoading l:
                            volumeOrMass = l.getProperty("m");
                            break;

                        case INonburnableLoading l:
                            break;

                        default:
                            continue;
                    }

                    if (volumeOrMass != null || obj is INonburnableLoading)
                    {
                        string formattedQuantityMultipliedVolumeOrMass = string.Empty;

                        if (volumeOrMass is CDoubleProperty property)
                        {
                            // The reported amount is the single-unit value times the merged
                            // quantity, formatted with the property's own format and joined to its
                            // unit by a LaTeX non-breaking space.
                            formattedQuantityMultipliedVolumeOrMass = (quantity * property.getValue()).ToStringEx(property.Format) + "~" + (property.MeasureUnit);

                            var cells = new List<string> { obj.Name.ToLatexValidString(), obj.Substance?.SubstanceName?.ToLatexValidString() ?? string.Empty };

                            if (anyQuantityMoreThanOne)
                            {
                                cells.Add(quantity.ToString());
                            }

                            cells.Add(formattedQuantityMultipliedVolumeOrMass);

                            if (anyInGroupDp)
                            {
                                if (obj is IExplosionLoading explosionLoading && explosionLoading.isInGroupDP)
                                {
                                    // Capped at the loading's MaxQuantityInGroup: a quantity of 6
                                    // with a cap of 4 shows 4.
                                    cells.Add(Math.Min(quantity, explosionLoading.MaxQuantityInGroup).ToString());
                                }
                            }

                            table.AddRow(cells);
                        }
                        else
                        {
                            table.AddRow(new[] { obj.Name.ToLatexValidString() });
                        }
                    }
                }
            }

            if (anyExplosionLoading)
            {
                latexTableOfLoadings.AddParagraph(@"* полная масса с учетом наличия трубопроводов и других условий определяется при расчете.");
            }

            return latexTableOfLoadings.ToString();
        }

        public string LatexCode
        {
            get
            {
                // A container whose parent is itself a composite is replaced by the containers
                // that use that parent composite, recursively. Only containers with a
                // non-composite parent are kept, and the set removes duplicates reached by
                // different paths.
                HashSet<ICompositeLoadingContainer> getUsingInroomContainers(ICompositeLoading compositeLoading)
                {
                    var l = new HashSet<ICompositeLoadingContainer>();

                    foreach (var container in compositeLoading.UsingContainers)
                    {
                        if (container.getParent() is ICompositeLoading parentLoading)
                        {
                            l.UnionWith(getUsingInroomContainers(parentLoading));
                        }
                        else
                        {
                            l.Add(container); // Composite Composite has been got to the top of the hierarchy
                        }
                    }

                    return l;
                }

                var stringBuilder = new System.Text.StringBuilder();
                stringBuilder.AppendLine(GetLatexTableOfLoadings());

                // Each top-level container is labelled with its parent chain names joined by
                // periods, then sorted with an alphanumeric comparer.
                var usingRoomContainers = getUsingInroomContainers(this).Select(x => new KeyValuePair<ICompositeLoadingContainer, string>(x, string.Join(". ", x.GetParentObjectsChain().Select(o => o.Name)))).OrderBy(x => x.Value, new AlphanumericStringComparer());

                if (usingRoomContainers.Any())
                {
                    stringBuilder.AddParagraph(@"\textbf{Горючая нагрузка «" + Name.ToLatexValidString() + @"» находится в следующих помещениях:}");

                    foreach (var kvp in usingRoomContainers)
                    {
                        // Each entry becomes a link to the container, built from its id.
                        stringBuilder.AddParagraph(@"\href{app://object/" + kvp.Key.getId() + @"}{" + kvp.Value.ToLatexValidString() + @"}");
                    }
                }
                else
                {
                    stringBuilder.AddParagraph(@"Горючая нагрузка «" + Name.ToLatexValidString() + @"» в проекте не используется.");
                }

                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Containers that reference this composite; LatexCode starts its upward search for places
        /// of use from here.
        /// </summary>
        public HashSet<ICompositeLoadingContainer> UsingContainers { get; set; } = new HashSet<ICompositeLoadingContainer>();
        #endregion
    }
}
