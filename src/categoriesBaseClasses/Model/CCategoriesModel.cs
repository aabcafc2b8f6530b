/*
 * Transactional model with post-load housekeeping and cached lookups. After loading, every
 * substance is gathered under the single substance manager, merging duplicates of the same type
 * and name. All reporting objects are then reset, and base loading finishes last. Lookups of the
 * substance manager and composite loading manager are cached until clear. A message subscription
 * marks results stale whenever a result-affecting property changes.
 */
using telrara.Buses;
using telrara.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Objects;
using categories.BaseClasses;
using System.Data;
using categories.Properties;

namespace categories.Model
{
    public class CCategoriesModel : CTransactionModel
    {
        public CCategoriesModel() : base()
        {
            // The subscription is made once per model instance, so every property-change message
            // reaches OnPropertyChangedMessage.
            MessageBus.subscribeToMessage((int)telrara.Info.MessageCode.OBJECT_PROPERTY_CHANGED, OnPropertyChangedMessage);
        }

        private ISubstanceManager _substanceManager;
        private ICompositeLoadingManager _compositeLoadingManager;

        /// <summary>
        /// Cleared by OnPropertyChangedMessage when a property that affects results changes.
        /// </summary>
        public bool IsCalculated = false;

        public override void executeAfterLoad()
        {
            // Substances are moved before categories are reset and before base post-load runs, so
            // both see the merged substance set.
            MoveSubstancesToSubstanceManager();
            ResetCategories();
            base.executeAfterLoad();
        }

        private void MoveSubstancesToSubstanceManager()
        {
            var manager = getFirstObject<ISubstanceManager>();
            var substanceForMove = getObjectsCast<ISubstance>().Where(s => s.getParent() != manager);
            if (substanceForMove.Any())
            {
                // The modified flag is saved here and restored at the end, so this load-time
                // rearrangement does not leave the model marked as changed.
                var isModelChanged = ParameterBus.getParameter<bool>("IsModelChanged", false);
                // Substances moved in this pass are added to this list, so later duplicates in the
                // same pass match them.
                var substancesInApparates = manager.getChildsCast<ISubstance>();
                foreach (var substance in substanceForMove)
                {
                    var parent = substance.getParent();
                    // A substance with no parent is destroyed and removed from the model.
                    if (parent == null)
                    {
                        substance.Destroy();
                        _objects.Remove(substance);
                        continue;
                    }

                    var substanceInApparateType = substance.GetType();
                    // A duplicate must match both the exact runtime type and the name. For
                    // example, two apparatuses owning separate "Methane" gases of the same type
                    // end up sharing one.
                    var existingSubstance = substancesInApparates.Find(s =>
                        s.GetType().Equals(substanceInApparateType) &&
                        s.SubstanceName.Equals(substance.SubstanceName));
                    if (existingSubstance != null)
                    {
                        // The owner is repointed to the existing managed substance with
                        // notifications off, and the duplicate is detached and destroyed. A
                        // duplicate whose parent is not IObjectWithSubstance is left in place.
                        if (parent is IObjectWithSubstance owsParent)
                        {
                            bool isNotificationEnabled = owsParent.IsChangeNotificationEnabled;
                            owsParent.IsChangeNotificationEnabled = false;
                            owsParent.Substance = existingSubstance as IBurnableSubstance;
                            substance.setParent(null);
                            owsParent.IsChangeNotificationEnabled = isNotificationEnabled;
                            substance.Destroy();
                            _objects.Remove(substance);
                        }
                    }
                    else
                    {
                        // With no existing match, the substance is reparented under the manager
                        // while its old parent's notifications are suppressed, then restored.
                        var isNotificationEnabled = parent.IsChangeNotificationEnabled;
                        parent.IsChangeNotificationEnabled = false;
                        substance.setParent(manager);
                        parent.IsChangeNotificationEnabled = isNotificationEnabled;
                        substancesInApparates.Add(substance);
                    }
                }
                ParameterBus.setParameter("IsModelChanged", isModelChanged);
            }
        }

        public void ResetCategories()
        {
            foreach (var obj in getObjectsCast<IReportingObject>())
                obj.Reset();
        }


        public override T getFirstObject<T>()
        {
            // On the first call the manager is fetched from the base lookup and kept. While the
            // base lookup returns null, each call queries again.
            if (typeof(T) == typeof(ISubstanceManager))
            {
                if (_substanceManager == null)
                    _substanceManager = base.getFirstObject<ISubstanceManager>();
                return _substanceManager as T;
            }
            else if (typeof(T) == typeof(ICompositeLoadingManager))
            {
                if (_compositeLoadingManager == null)
                    _compositeLoadingManager = base.getFirstObject<ICompositeLoadingManager>();
                return _compositeLoadingManager as T;
            }
            else
                return base.getFirstObject<T>();
        }

        public override void clear()
        {
            base.clear();
            // The cached managers are dropped so lookups after clearing do not return objects from
            // the previous model.
            _substanceManager = null;
            _compositeLoadingManager = null;
        }

        void OnPropertyChangedMessage(object arg)
        {
           var prop = arg as IProperty;
           // Only properties flagged as affecting the result invalidate the calculation.
           if (prop != null && prop.isAffectsTheResult)
           {
              IsCalculated = false;
           }
        }

        public override List<T> getObjectsCastSorted<T>()
        {
            var list = getObjectsCast<T>();
            // Lists are ordered with the shared CategoriesObjectComparer instance.
            list.Sort((x, y) => CategoriesObjectComparer.GetInstance().Compare((IObject)x, (IObject)y));
            return list;
        }
    }
}
