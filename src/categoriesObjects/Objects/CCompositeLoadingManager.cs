using System;
using System.Collections.Generic;
using System.Linq;

using telrara;
using telrara.Objects;


using categories.Properties;
using categories.BaseClasses;

namespace categories.Objects
{
    /// <summary>
    /// Model-level object that orders composite loadings so each can be calculated after the
    /// composites it uses.
    /// </summary>
    public class CCompositeLoadingManager : CObject, ICompositeLoadingManager
    {
        #region Конструкторы

        public CCompositeLoadingManager() :
            base()
        {
            // Name indexing is off for this object.
            IsNameIndexEnabled = false;
        }

        #endregion

        #region Реализация методов интерфейса

        public override string getDefaultName()
        {
            return Resources.CompositeLoadingManager;
        }

        #region Image

        public string ImageName
        {
            get
            {
                return "CompositeLoadingManager.png";
            }
        }

        #endregion

        /// <summary>
        /// Приведение объекта к классу, которому можно установить родителем
        /// </summary>
        public override IObject castToParent(IObject obj)
        {
            // Returns null for every object.
            return null;
        }

        public override void initialize()
        {
            base.initialize();

            //Запрет на удаление объекта пользователем
            setCanBeDeletedByUser(false);

            // The manager's name is hidden from the user.
            getProperty("Name").IsVisible = false;
        }

        #endregion

        /// <summary>
        /// В зависимости от иерархии составных ГН возвращается их упорядоченный список.
        /// Первым в списке идет ГН, которая ни от чего не зависит. В последнем ГН, которая зависит от всех предыдущих.
        /// Это позволит начать расчет ГН с первой и получить данные необходимые для расчетов последующих ГН
        /// </summary>
        /// <returns></returns>
        public List<ICompositeLoading> GetCompositeLoadingsOrderedByUsing()
        {
            // Collects composites linked from enabled containers. The set keeps one entry when
            // several containers link the same composite.
            HashSet<ICompositeLoading> collectResult = new HashSet<ICompositeLoading>(
                _model
                .getObjectsCast<ICompositeLoadingContainer>()
                .Where(x => x.IsEnabled)
                .Select(x => x.CompositeLoading)
                );

            List<ICompositeLoading> result = new List<ICompositeLoading>();

            void AddChildsBottomUpRecursive(IEnumerable<ICompositeLoading> composites)
            {
                //Наибольший порядок в составной ГН указывает на то, что для нее этот объект найден
                //как используемый в другой составной ГН, поэтому наибольший порядок определяет
                //итеративный порядок расчета для тех составных ГН, связи между которыми существуют через
                //слагаемые ГН.
                //Порядок в составной ГН увеличивается наверх, например, если есть ГН 1, 2, 3, где 1 зависит
                //от 2, а 2 зависит от 3. То 3-й будет сначала считаться, т.к. у него будет больший порядок,
                //затем 2 со значением порядка в нем = 2, и в конце 1.
                foreach (var c in composites.OrderBy(x => x, CategoriesObjectComparer.GetInstance()))
                {
                    // A composite reached through several parents is added once, at its first,
                    // deepest position. Example: 1 uses 2 and 2 uses 3 gives [3, 2, 1].
                    if (!result.Contains(c))
                    {
                        // Unlike the starting set, nested containers are followed whether enabled
                        // or not.
                        AddChildsBottomUpRecursive(c.getChildsCast<ICompositeLoadingContainer>().Select(x => x.CompositeLoading));

                        result.Add(c);
                    }
                }
            }

            // With no enabled containers the result is an empty list.
            if (!collectResult.Any())
            {
                return result;
            }

            AddChildsBottomUpRecursive(collectResult);

            return result;
        }
    }
}
