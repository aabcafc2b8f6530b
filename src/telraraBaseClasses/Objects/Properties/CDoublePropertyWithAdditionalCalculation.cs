/*
 * Adds to a double property an optional link to a calculation object kept as a child of the owner,
 * switched on by a separate bool property of that owner. GetAdditionalCalculation finds or creates
 * that child and runs it if it has no report yet, and DeleteAdditionalCalculation takes it away
 * again. The generic subclass only fixes the calculation type.
 */
using System;

namespace telrara.Objects.Properties
{
    /// <summary>
    /// Числовое свойство, значение которого может быть получено дополнительным расчётом (дочерний объект владельца).
    /// Признак "рассчитано" хранится в отдельном логическом свойстве владельца.
    /// </summary>
    public class CDoublePropertyWithAdditionalCalculation : CDoubleProperty
    {
        private readonly Type _calculationType;
        private readonly CBoolProperty _isCalculatedProperty;

        protected CDoublePropertyWithAdditionalCalculation(string name, IObject linkedObject, string fieldName, CBoolProperty isCalculatedProperty, Type calculationType)
            : base(name, linkedObject, fieldName)
        {
            _isCalculatedProperty = isCalculatedProperty;
            _calculationType = calculationType;
        }

        /// <summary>
        /// Значение получено расчётом; изменение считается действием пользователя.
        /// </summary>
        public bool IsCalculated
        {
            // Without a flag property the value is treated as not calculated.
            get => _isCalculatedProperty?.getValue() ?? false;
            set
            {
                // setValue also returns true when the flag already had that value, so the
                // user-change callback fires then too; a rejected value fires nothing.
                if (_isCalculatedProperty == null || !_isCalculatedProperty.setValue(value)) return;
                _isCalculatedProperty.onValueChangedByUser();
            }
        }

        private CAdditionalCalculation? find()
        {
            // Subclasses of the calculation type match as well; the first matching child is used.
            foreach (CAdditionalCalculation c in LinkedObject.getChildsCast<CAdditionalCalculation>())
                if (_calculationType.IsInstanceOfType(c)) return c;
            return null;
        }

        /// <summary>
        /// Расчёт (создаётся дочерним объектом владельца при первом обращении); null, если значение не рассчитывается.
        /// Если отчёта ещё нет, расчёт выполняется.
        /// </summary>
        public CAdditionalCalculation? GetAdditionalCalculation()
        {
            // While the flag is off nothing is created and null is returned.
            if (!IsCalculated) return null;
            CAdditionalCalculation? calculation = find();
            if (calculation == null)
            {
                // The true argument allows a non-public parameterless constructor. The object is
                // initialized before it is attached to the owner and added to the model.
                calculation = (CAdditionalCalculation)Activator.CreateInstance(_calculationType, true)!;
                calculation.initialize();
                calculation.setParent(LinkedObject);
                LinkedObject.Model?.addObject(calculation, true);
            }
            // An empty report is taken to mean the calculation has not run yet, so an existing
            // calculation is not recomputed on every call.
            if (string.IsNullOrEmpty(calculation.LatexReport)) calculation.Calculate();
            return calculation;
        }

        public void DeleteAdditionalCalculation()
        {
            CAdditionalCalculation? calculation = find();
            if (calculation == null) return;
            // A calculation that is in a model is removed through the model; otherwise it is only
            // detached from the owner.
            if (calculation.Model != null) calculation.Model.removeObject(calculation);
            else calculation.setParent(null);
        }
    }

    public class CDoublePropertyWithAdditionalCalculation<T> : CDoublePropertyWithAdditionalCalculation where T : CAdditionalCalculation
    {
        public CDoublePropertyWithAdditionalCalculation(string name, IObject linkedObject, string fieldName, CBoolProperty isCalculatedProperty)
            : base(name, linkedObject, fieldName, isCalculatedProperty, typeof(T)) { }
    }
}
