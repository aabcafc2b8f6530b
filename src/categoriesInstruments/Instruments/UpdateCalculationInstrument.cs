/*
 * On F5 or either of its two named controls, resets every reporting object in the model and then
 * sends query 4107 with a null CurrentObject, all inside an AutoSaveDisabler scope.
 */
using telrara.Buses;
using telrara.Executors;
using telrara.Helpers;
using telrara.Instruments;
using categories.BaseClasses;

namespace categories.Instruments
{
    public class UpdateCalculationInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();

            addComponentName("mnuUpdateCalculation");
            addComponentName("btnUpdateCalculation");
            setToolTip("UpdateCalculation");
            setHotKeyToolTip("F5");
        }

        public override void select()
        {
            // The using block disposes the disabler when the block exits, even if Reset or
            // sendQuery throws.
            using (new AutoSaveDisabler(_model))
            {
                base.select();

                foreach (var reprintObject in _model.getObjectsCast<IReportingObject>())
                    reprintObject.Reset();

                CQuery query = new CQuery(4107);
                query.setParameter("CurrentObject", null);

                MessageBus.sendQuery(query);
            }
        }
    }
}
