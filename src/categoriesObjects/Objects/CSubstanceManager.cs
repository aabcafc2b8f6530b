/*
 * A container for the model's substances. castToParent returns null, so it is never reparented;
 * the user cannot delete it, its Name is hidden and name indexing is off. ClearUsedPropertiesFlag
 * resets the used-property Tag flags on each ISubstance child by calling that child's own
 * ClearUsedPropertiesFlag.
 */
using telrara;
using telrara.Objects;

using categories.Objects.AdditionalCalculation;
using categories.BaseClasses;

namespace categories.Objects
{
    public class CSubstanceManager : CObject, ISubstanceManager
    {
        #region Конструкторы

        public CSubstanceManager() :
            base()
        {
            IsNameIndexEnabled = false;
        }

        #endregion

        #region Реализация методов интерфейса

        public override string getDefaultName()
        {
            return categories.Properties.Resources.SubstanceManager;
        }

        #region Image

        public string ImageName
        {
            get
            {
                return "SubstanceManager.png";
            }
        }

        #endregion

        /// <summary>
        /// Приведение объекта к классу, которому можно установить родителем
        /// </summary>
        public override IObject castToParent(IObject obj)
        {
            return null;
        }

        public override void initialize()
        {
            base.initialize();

            //Запрет на удаление объекта пользователем
            setCanBeDeletedByUser(false);

            getProperty("Name").IsVisible = false;
        }

        #endregion

        public void ClearUsedPropertiesFlag()
        {
            // Only children that are ISubstance are visited.
            getChildsCast<ISubstance>()
                .ForEach
                (
                    x =>
                    {
                        x.ClearUsedPropertiesFlag();
                    }
                    );
        }
    }
}
