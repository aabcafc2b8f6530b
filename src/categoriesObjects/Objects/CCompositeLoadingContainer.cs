/*
 * Links a composite fire loading with a quantity and writes report sections for it. Two values are
 * cached: the linked composite's nested table, scaled by Quantity, and a flattened list of
 * explosion loadings. That list is collected from the composite and from every composite reached
 * through its enabled containers. Reset clears both caches. CalculateCategory and UpdateClassPUE
 * write the table, followed by one subsection for each explosion loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Common;
using telrara.Objects;
using categories.BaseClasses;
using categories.Objects.Properties;
using categories.Properties;
using LaTeX;

namespace categories.Objects
{
    /// <summary>
    /// Контейнер составной горючей нагрузки
    /// </summary>
    internal class CCompositeLoadingContainer : CLoading, ICompositeLoadingContainer
    {
        #region CObject
        public override void initialize()
        {
            base.initialize();
            // The third argument names the backing field each property object is tied to, and the
            // getters below read those fields directly.
            CCompositeLoadingLinkProperty _pCompositeLoading = new CCompositeLoadingLinkProperty("CompositeLoading", this, "_CompositeLoading")
            {
                DisplayName = Resources.FireLoading,
                Category = "01_Calc",
                MinWidthEditField = 200,
            };

            CIntProperty pQuantity = new CIntProperty("Quantity", this, "_Quantity")
            {
                DisplayName = Resources.Quantity,
                Category = "01_Calc",
                MinWidthEditField = 70,
                isAffectsTheResult = true,
            };

            addProperty(_pCompositeLoading);
            addProperty(pQuantity);
        }

        public override string ImageName => "CompositeLoadingContainer.png";
        public override string getDefaultName() => Resources.CompositeLoadingContainer;
        #endregion

        #region CompositeLoading
        protected ICompositeLoading _CompositeLoading;

        public ICompositeLoading CompositeLoading
        {
            get => _CompositeLoading;
            set => setPropertyValue("CompositeLoading", value);
        }

        /// <summary>
        /// Notifications are turned off before the link is cleared, so detaching the composite
        /// during removal raises no change notifications.
        /// </summary>
        public override void beforeRemove(List<IObject> removingObjects)
        {
            IsChangeNotificationEnabled = false;

            CompositeLoading = null;

            base.beforeRemove(removingObjects);
        }
        #endregion

        #region Quantity
        /// <summary>
        /// Starts at 1, so a new container counts its composite once.
        /// </summary>
        protected int _Quantity = 1;

        public int Quantity
        {
            get => _Quantity;
            set => setPropertyValue("Quantity", value);
        }
        #endregion

        #region Methods

        private string _latexTableOfLoadings_stored;
        private List<IExplosionLoading> _sortedChildExplosionLoadings_stored;

        /// <summary>
        /// A null list cache and an empty table cache both make the getters rebuild on their next
        /// access.
        /// </summary>
        public override void Reset()
        {
            SortedChildExplosionLoadings = null;
            LatexTableOfLoadings = string.Empty;

            base.Reset();
        }

        private string LatexTableOfLoadings
        {
            get
            {
                if (string.IsNullOrEmpty(_latexTableOfLoadings_stored))
                {
                    // Quantity is passed as the root quantity, so the summary totals include this
                    // container's multiplier.
                    _latexTableOfLoadings_stored = CompositeLoading.GetLatexTableOfLoadings(Quantity);
                }

                return _latexTableOfLoadings_stored;
            }

            set
            {
                _latexTableOfLoadings_stored = value;
            }
        }

        protected override void CalculateCategory(IPlacement c)
        {
            // Appends without clearing, unlike UpdateClassPUE, which starts the report over and
            // also includes the PUE results.
            _latexCategory.AppendLine(LatexTableOfLoadings);

            AppendReportFromChilds(false);
        }

        public override void UpdateClassPUE(IPlacement placement)
        {
            _latexCategory.Clear();
            _latexCategory.AppendLine(LatexTableOfLoadings);

            AppendReportFromChilds(true);
        }

        // Класс зоны по ФЗ-123 определяется для каждой одиночной нагрузки составной (CPlacement.UpdateClassFZ)
        public override void UpdateClassFZ(IPlacement placement) { }

        private List<IExplosionLoading> SortedChildExplosionLoadings
        {
            get
            {
                if (_sortedChildExplosionLoadings_stored == null)
                {
                    var childComposites = new List<ICompositeLoading>();

                    // Post-order walk: a composite is added only after the composites linked from
                    // its enabled containers, so deeper composites come first. The Contains check
                    // skips a composite already reached through another container. Example: if
                    // root R links to A and A links to B, the order is B, A, R.
                    void AddChildsBottomUpRecursive(IEnumerable<ICompositeLoading> composites)
                    {
                        foreach (var composite in composites.OrderBy(x => x, CategoriesObjectComparer.GetInstance()))
                        {
                            if (!childComposites.Contains(composite))
                            {
                                AddChildsBottomUpRecursive(composite.getChildsCast<ICompositeLoadingContainer>().Where(x => x.IsEnabled && x.CompositeLoading != null).Select(x => x.CompositeLoading));
                                childComposites.Add(composite);
                            }
                        }
                    }

                    AddChildsBottomUpRecursive(new[] { CompositeLoading });

                    _sortedChildExplosionLoadings_stored = new List<IExplosionLoading>();

                    // Takes only the direct, enabled explosion-loading children of each composite,
                    // sorted within that composite.
                    foreach (var composite in childComposites)
                    {
                        var addedExplosionLoadings = composite.getChildsCast<IExplosionLoading>().Where(x => x.IsEnabled).OrderBy(x => x, CategoriesObjectComparer.GetInstance());
                        _sortedChildExplosionLoadings_stored.AddRange(addedExplosionLoadings);
                    }
                }

                return _sortedChildExplosionLoadings_stored;
            }

            set
            {
                _sortedChildExplosionLoadings_stored = value;
            }
        }

        public void AppendReportFromChilds(bool isIncludeClassesPUEResults)
        {
            foreach (var explosionLoading in SortedChildExplosionLoadings)
            {
                // Each section title joins the container's name and the loading's name.
                using (new CLatexSubSubSection(_latexCategory, $"«{Name.ToLatexValidString()}. {explosionLoading.Name.ToLatexValidString()}»"))
                {
                    _latexCategory.Append(isIncludeClassesPUEResults ? explosionLoading.LatexCode_Category + explosionLoading.LatexCode_ClassPUE : explosionLoading.LatexCode_Category);
                }
            }
        }
        #endregion

        #region Clone
        public override IObject CloneWithoutAddingToModel()
        {
            var clone = base.CloneWithoutAddingToModel() as CCompositeLoadingContainer;
            // The clone gets its own copy of the linked composite instead of sharing it; a null
            // link stays null.
            clone.CompositeLoading = CompositeLoading?.CloneWithoutAddingToModel() as CCompositeLoading;
            return clone;
        }
        #endregion
    }
}
