/*
 * Deletes model objects named by a query, in stages that can each shrink the list. It collects
 * targets from "Objects" or from a single "Object", where a group expands to its deletable
 * children. It then drops substances from mixed selections and lets the user reassign objects that
 * use a substance being deleted, or keep that substance. After an optional confirmation it refuses
 * composite loadings that containers still reference, records a memento and removes what is left.
 * The nextCursorObject field carries the cursor target from collection to
 * SetCursorAfterObjectIsDeleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using telrara;
using telrara.Objects;
using telrara.Buses;
using telrara.Operations;
using categories.BaseClasses;

namespace categories.Executors
{
	public class DeleteObjectExecutor:telrara.Executors.CExecutor
	{
        //курсор после удаления объектов
        protected IObject nextCursorObject = null;

		public override void initialize()
		{
			base.initialize();
			// Registers this executor for operation code 13 after base initialization.
			addOperationCode(13);
		}

		public override void execute(telrara.Executors.IQuery query)
		{
			if (query == null) return;

			//список объектов к удалению
			List<IObject> objsToDelete = query.getParameter<List<IObject>>("Objects", null);

			// A supplied "Objects" list takes precedence, and its entries skip the isCanBeDeleted
			// checks below; "Object" is read only when the list is absent.
			if (objsToDelete==null)
			{
				IObject obj = query.getParameter<IObject>("Object", null);

				//проверка возможности удаления
				if (obj == null || !obj.isCanBeDeleted()) return;

				objsToDelete = new List<IObject>();
				// A group is never deleted itself: only its children that pass both isCanBeDeleted
				// and isCanBeDeletedByUser are queued. A plain object needs only isCanBeDeleted.
				if (obj is CGroupObject)
				{
                    //ищем удаляемых потомков
                    foreach (var dObj in (obj as CGroupObject).getObjects())
                    {
                        if (dObj.isCanBeDeleted() && dObj.isCanBeDeletedByUser())
                        {
                            objsToDelete.Add(dObj);
                            // Overwritten on each match, so after the loop it holds the parent of
                            // the last qualifying child.
                            nextCursorObject = dObj.getParent();
                        }
                    }
                }
				else
                {
                    objsToDelete.Add(obj);
                    nextCursorObject = obj.getParent();
                }
			}

			// Reached with an empty list, for example for a group with no deletable children; the
			// user is told and nothing changes.
			if (!objsToDelete.Any())
			{
				System.Windows.MessageBox.Show("Нет объектов для удаления", telrara.Properties.Resources.DeletingObjectHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
				return;
			}

			// In a mixed selection the substances are dropped: [room, gasA] becomes [room].
			// Substances therefore go through the replacement step below only when every selected
			// object is a substance.
			if (objsToDelete.Any(x => !(x is ISubstance)))
			{
				if (objsToDelete.Any(x => x is ISubstance))
				{
					objsToDelete.RemoveAll(x => x is ISubstance);
				}
			}

			List<ISubstance> innerSubs = objsToDelete.Where(x => x is ISubstance).Cast<ISubstance>().ToList();
			if (innerSubs.Any())
			{
				//горючие нагрузки, кроме тех, что мы удаляем
				IOrderedEnumerable<ISubstance> subsAvailableForReplace = (_model.getFirstObject<ISubstanceManager>() as IObject).getChildsCast<ISubstance>().Except(innerSubs).OrderBy(s => s.SubstanceName);

				// Every object in the model that carries a substance, gathered once and filtered
				// per substance in the loop.
				List<IObjectWithSubstance> objWithSubsUsedInInnerSubs = _model.getObjectsCast<IObjectWithSubstance>();

				foreach (var substance in innerSubs)
				{
					//заменяемые объекты
					List<IObjectWithSubstance> objectsWithThisSubstance = objWithSubsUsedInInnerSubs.Where(x=>x.Substance == substance).ToList();

					// A substance no object uses needs no replacement and stays queued for
					// deletion.
					if (objectsWithThisSubstance.Any())
					{
						//можно заменять только на такую же горючую нагрузку
						var substituteCandidates = subsAvailableForReplace.Where(
							s =>
							{
								// A replacement must be of the same kind (gas, liquid, dust or
								// solid). Deleting a gas when only liquids remain yields no
								// candidates.
								if (((substance is IGas) && (s is IGas)) || ((substance is ILiquid) && (s is ILiquid))
									|| ((substance is IDust) && (s is IDust)) || ((substance is ISolid) && (s is ISolid)))
									return true;
								else
									return false;
							});
						// With no same-kind candidate the substance is kept and the other queued
						// substances are still processed.
						if (!substituteCandidates.Any())
						{
							System.Windows.MessageBox.Show("Горючая нагрузка " + substance.SubstanceName + " используется в модели." + Environment.NewLine + "Удаление невозможно.", "Удаление горючей нагрузки", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            objsToDelete.Remove(substance);
							continue;
						}
                        else
                        {
                            //диалог с выбором замещающего объекта

                            var replacingDialog = new Controls.Dialogs.SubstanceReplaceDialog(substance, substituteCandidates);
                            // ShowDialog returns true, false or null; anything but true counts as
                            // a refusal.
                            bool? dialogRes = replacingDialog.ShowDialog();
                            if (dialogRes == true)
                            {
                                //заменяем горючую нагрузку в найденных объектах
                                objectsWithThisSubstance.ForEach(app => app.Substance = replacingDialog.SelectedSubstance as IBurnableSubstance);
                            }
                            else
                            {
                                //пользователь отказался от замены - горючая нагрузка не будет удалена
                                objsToDelete.Remove(substance);
                            }
                        }

                    }
				}
			}

            // Every candidate was kept back by the substance step, so nothing is removed and no
            // message is shown.
            if (!objsToDelete.Any())
                return;

            // A confirmation is asked only when a non-substance is queued and the query sets
            // "IsShowQueryDialog" (false by default). Substance-only deletions were already
            // settled in the replacement dialog.
            if (!objsToDelete.All(x => x is ISubstance))
            {
                if (query.getParameter("IsShowQueryDialog", false))
                {
                    string caption = telrara.Properties.Resources.DeletingObjectHeader;
                    if (System.Windows.MessageBox.Show("Удалить " + string.Join(", ", objsToDelete.Select(x=>x.ObviousName)) + "?", caption, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                        return;
                }
			}

            //обработка горючей нагрузки в форм
            //удалять можно, если в моделе нет родителей форм
            List<IObject> forms = objsToDelete.Where(x => x is ICompositeLoading).ToList();

            // This check runs after the confirmation, so a form the user confirmed can still be
            // kept here.
            if (forms.Any())
            {
                var compositeLoadings = _model.getObjectsCast<ICompositeLoadingContainer>();

                foreach (IObject form in forms)
                {
                    //родители формы
                    var containers = compositeLoadings.Where(x => x.CompositeLoading == form);
                    if (containers.Any())
                    {
                        //получаем объекты с именами
                        var forbiddenObjectsNames = string.Join("; ", containers.Select(x => x.getParent()).Distinct().OrderBy(x => x.Name).OrderBy(x => x.GetType().Name).Select( x => x.Name));

                        System.Windows.MessageBox.Show("Горючая нагрузка " + form.Name + " используется в модели (" + forbiddenObjectsNames + ")." + Environment.NewLine + "Удаление невозможно.", "Удаление горючей нагрузки", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        objsToDelete.Remove(form);
                    }
                }
            }

            (_model as telrara.Model.ITransactionModel)?.OnMemento(objsToDelete);
            // The memento call above gets the final list before removal, and only when the model
            // implements ITransactionModel.
            _model.removeObjects(objsToDelete);

            //если курсор нужно переопределить
            if (query.getParameter<bool>("IsChangeCursorAfterDeleting", false))
			{
                // The cursor moves only when the query asks for it with
                // "IsChangeCursorAfterDeleting" (false by default).
                SetCursorAfterObjectIsDeleted();
            }
			
		}

        /// <summary>
        /// Moves the cursor to the first remaining child of nextCursorObject, or to
        /// nextCursorObject itself if it has none. For example, deleting room R of building B puts
        /// the cursor on B's first remaining room, or on B. Without a stored object it falls back
        /// to the model's first object.
        /// </summary>
        protected virtual void SetCursorAfterObjectIsDeleted()
        {
            //если удален объект, остается курсор - переопределяем его
            if (nextCursorObject != null)
            {
                var children = nextCursorObject.getChildsCast<IObject>();
                if (children.Any())
                {
                    // The field is overwritten with the child, so it keeps the last cursor target
                    // for later calls.
                    nextCursorObject = children[0];
                }
                _model.Cursor.Object = nextCursorObject;

            }
            else
            {
                //если курсор не осталось - определяем курсор в модели
                nextCursorObject = _model.getFirstObject<IObject>();
                // In an empty model the cursor is left as it was.
                if (nextCursorObject != null)
                {
                    _model.Cursor.Object = nextCursorObject;
                }
            }
        }
    }
}
