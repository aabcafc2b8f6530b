/*
 * Flattens the loadings under a composite loading or a placement into a map from each enabled
 * single-substance loading to the number of times it occurs. Both public entry points share one
 * private walker. The walker recurses through composite-loading containers and multiplies nested
 * counts by each container's Quantity.
 */
using telrara.Objects;
using System.Collections.Generic;
using System.Linq;

namespace categories.BaseClasses
{
    public static class CompositeLoadingExtentions
    {
        /// <summary>
        /// Возвращает все единичные загрузки с учетом составных загрузок, заложенных в составные загрузки
        /// </summary>
        public static Dictionary<ISingleSubstanceLoading, int> GetAllEnabledSingleLoadings(this ICompositeLoading compositeLoading) 
            => FlattenEnabledSingleLoadings(compositeLoading);

        /// <summary>
        /// Same flattening as the composite overload, applied to the loadings placed directly in a
        /// placement.
        /// </summary>
        public static Dictionary<ISingleSubstanceLoading, int> GetAllEnabledSingleLoadings(this IPlacement placement)
            => FlattenEnabledSingleLoadings(placement);

        /// <summary>
        /// Возвращает все единичные загрузки с учетом составных загрузок, заложенные в составные загрузки
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static Dictionary<ISingleSubstanceLoading, int> FlattenEnabledSingleLoadings(IObject obj) 
        {
            Dictionary<ISingleSubstanceLoading, int> result = [];
            // Disabled children are dropped here, so a disabled container also hides everything
            // nested inside it.
            IEnumerable<ILoading> childs = obj.getChildsCast<ILoading>().Where(x => x.IsEnabled);
            foreach (ILoading loading in childs)
            {
                if (loading is ISingleSubstanceLoading singleLoading)
                {
                    result.Add(singleLoading, 1);
                    continue;
                }
                
                if (loading is ICompositeLoadingContainer compositeLoadingContainer) 
                {
                    // A container with no composite assigned contributes nothing.
                    if (compositeLoadingContainer.CompositeLoading == null)
                        continue;

                    Dictionary<ISingleSubstanceLoading, int> dictInUnderlyingCompositeLoading = compositeLoadingContainer.CompositeLoading.GetAllEnabledSingleLoadings();

                    foreach (KeyValuePair<ISingleSubstanceLoading, int> kvp in dictInUnderlyingCompositeLoading)
                    {
                        int resultingCount;
                        // Nested counts are multiplied by the container's Quantity and added to
                        // any count already present. Example: a composite holding L directly, plus
                        // a container of Quantity 2 whose composite holds L, yields L = 1 + 1*2 =
                        // 3; an outer container of Quantity 3 around it contributes 9.
                        if (result.TryGetValue(kvp.Key, out resultingCount))
                            result[kvp.Key] = resultingCount + kvp.Value * compositeLoadingContainer.Quantity;
                        else
                            result.Add(kvp.Key, kvp.Value * compositeLoadingContainer.Quantity);
                        
                    }
                }
            }
            return result;
        }
    }
}
