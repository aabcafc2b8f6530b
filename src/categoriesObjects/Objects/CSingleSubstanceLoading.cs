/*
 * Base for a fire load made of a single substance, with a total mass and a fuel flag. The
 * substance link is the editor property "SubstanceName", backed by the _Substance field. The
 * Substance setter writes through that property and then refreshes property conditions. The
 * three-argument constructor instead stores the substance directly and registers this loading in
 * the substance's UsingObjects. Subclasses pick a default substance in
 * TrySelectSubstanceFromExisting and compute the lower flammability limit in GetLmin, and
 * FullMassForCategoryV hands over the mass only when it is positive.
 */
using System.Collections.Generic;

using telrara;
using telrara.Objects;

using categories.Properties;
using categories.BaseClasses;
using categories.BaseClasses.Properties;

namespace categories.Objects
{
    /// <summary>
    /// Горючая нагрузка представленная одним горючим вещества
    /// </summary>
    public abstract class CSingleSubstanceLoading : CLoading, ISingleSubstanceLoading
    {
        #region _Substance

        protected IBurnableSubstance _Substance = null;

        public IBurnableSubstance Substance
        {
            get { return _Substance; }
            set
            {
                // Assigning the current substance again does nothing, so no property write or
                // condition refresh happens.
                if (value != _Substance)
                {
                    // The write goes through the "SubstanceName" property, whose backing field is
                    // _Substance, and is followed by a refresh with true.
                    setPropertyValue("SubstanceName", value);
                    UpdatePropertiesCondition(true);
                }
            }
        }

        /// <summary>
        /// Действия перед удалением объекта из модели
        /// </summary>
        public override void beforeRemove(List<IObject> removingObjects)
        {
            // The substance link is cleared while change notifications are off, and before
            // base.beforeRemove runs.
            IsChangeNotificationEnabled = false;

            Substance = null;

            base.beforeRemove(removingObjects);
        }

        /// <summary>
        /// Можно ли выбрать вещество из числа существующих с последующей автоматической настройкой параметров объекта,
        /// в зависимости от выбранного вещества. Выбор осуществляется среди всех объектов CSubstance в модели.
        /// </summary>
        public abstract bool TrySelectSubstanceFromExisting();

        #endregion

        #region _IsUsedAsFuel

        protected bool _IsUsedAsFuel = false;

        /// <summary>
        /// Используется ли горючее вещество в качестве топлива для двигателей внутреннего сгорания
        /// </summary>
        public bool IsUsedAsFuel
        {
            get
            {
                return _IsUsedAsFuel;
            }
        }

        #endregion

        #region _m

        /// <summary>
        /// The default mass is 50. The property is hidden here, and a subclass decides whether to
        /// show it and how to bound it.
        /// </summary>
        protected double _m = 50;

        /// <summary>
        /// Суммарная масса горючего вещества, кг
        /// </summary>
        public double m
        {
            get
            {
                return _m;
            }
        }

        #endregion

        #region Конструкторы

        public CSingleSubstanceLoading()
            : base()
        { }

        public CSingleSubstanceLoading(string name, IBurnableSubstance substance, bool isUsedAsFuel)
            : base(name)
        {
            // substance must not be null, since it is dereferenced to add this loading to its
            // UsingObjects. Unlike the Substance setter, this path skips setPropertyValue and
            // UpdatePropertiesCondition.
            _Substance = substance;
            _Substance.UsingObjects.Add(this);

            _IsUsedAsFuel = isUsedAsFuel;
        }

        #endregion

        #region Реализация методов и свойств интерфейса IObject

        public override void initialize()
        {
            base.initialize();

            // The third argument names the backing field, so this property reads and writes
            // _Substance even though it is called "SubstanceName".
            addProperty(
                new CDBFlammableSubstancesProperty(
                    "SubstanceName",
                    this,
                    "_Substance",
                    (x) =>
                    {
                        x.DisplayName = Resources.FireLoading;
                        x.Category = "00_Identification";
                        x.isAffectsTheResult = true; // Влияет ли параметр на результат вычисления категории?
                        x.MinWidthEditField = 200;
                        x.WidthEditField = 200;
                        x.OnChangedByUser =
                            (c) =>
                            {
                                // User edits refresh conditions here with false. Code that goes
                                // through the Substance setter refreshes on its own with true.
                                UpdatePropertiesCondition(false);
                            };
                    }
                    )
                );

            //_isUsedAsFuel
            addProperty(new CBoolProperty(
                "IsUsedAsFuel",
                this,
                "_IsUsedAsFuel",
                (x) =>
                {
                    x.DisplayName = Resources.IsUsedAsFuel;
                    x.Category = "00_Identification";
                    x.isInReport = true;
                    x.isAffectsTheResult = true;
                    x.OnChange =
                        (c) =>
                        {
                            UpdatePropertiesCondition(false);
                        };
                }
                ));

            //_m
            addProperty(new CDoubleProperty(
                "m",
                this,
                "_m",
                (x) =>
                {
                    x.DisplayName = Resources.Mass;
                    x.isInReport = true;
                    // Hidden and unbounded at this level; CSolidLoading makes it visible with a
                    // minimum of 0.01.
                    x.IsVisible = false;
                    x.Format = "0.###";
                    x.MeasureUnit = telrara.Properties.Resources.muKg;
                    x.isAffectsTheResult = true;
                }
                ));
        }

        #endregion

        /// <summary>
        /// Масса горючей нагрузки для определения категории помещения
        /// </summary>
        public virtual double FullMassForCategoryV
        {
            get
            {
                // The negated form !(_m > 0) also rejects NaN, along with zero and negative
                // masses. The exception message starts with this loading's Name.
                if (!(_m > 0))
                {
                    throw new Exceptions.ConfigurationNotSupportedException(
                        Name + ". Масса горючей нагрузки должна быть больше нуля.", this);
                }

                return _m;
            }
        }

        #region Обработчики событий

        /// <summary>
        /// Performs the same refresh as the handlers attached in initialize.
        /// </summary>
        void SubstanceName_OnChangeByUser(object c)
        {
            UpdatePropertiesCondition(false);
        }

        void IsUsedAsFuel_OnChange(object c)
        {
            UpdatePropertiesCondition(false);
        }

        #endregion

        /// <summary>
        /// Вычисление нижнего концентрационного предела распространения пламени
        /// </summary>
        public abstract double GetLmin(double Hparam = 0);
    }
}
