/*
 * Recalculates categories for every enabled building and outdoor installation, but only after two
 * checks pass: no loading's full volume or dust mass is below its per-apparatus value, and no
 * ventilation room chain loops back to itself. The items are calculated one after another on the
 * thread pool behind a cancellable progress dialog, and they all add their errors to one shared
 * list. If errors came back, the user may reset the categories and run the whole command again.
 * The final broadcast tells all views to refresh.
 */
using telrara.Info;
using telrara.Buses;
using telrara.Controls.Dialogs.ParallelProgressDialog;
using telrara.Executors;
using telrara.Objects;
using telrara.Properties;
using categories.BaseClasses;
using categories.Controls.Dialogs;
using categories.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace categories.Executors
{
    public class UpdateCalculationExecutor : CExecutor
    {
        public override void initialize()
        {
            base.initialize();

            // Registers the operation code this executor answers to.
            addOperationCode(4107);
        }

        /// <summary>
        /// Runs on the calling thread between awaits, so the dialogs and model updates around the
        /// awaits stay on that thread and only the per-item calculations leave it.
        /// </summary>
        public async override void execute(IQuery query)
        {
            if (query == null)
                return;

            // Short-circuit order: the cyclic-link check runs only if the volume and mass check
            // passed, so the user sees at most one validation message per run.
            if (CheckApparatesFullVolume() && CheckCyclicalLinks())
            {
                List<IBuilding> enabledBuildings = (from b in _model.getObjectsCast<IBuilding>() where b.IsEnabled select b).ToList();
                List<IOutdoorInstallation> enabledInstallations = (from o in _model.getObjectsCast<IOutdoorInstallation>() where o.IsEnabled select o).ToList();
                // Total number of progress steps: one per enabled building plus one per enabled
                // installation.
                int taskCount = enabledBuildings.Count() + enabledInstallations.Count();

                List<Exception> exceptions = new List<Exception>();

                // Resets the substance manager's used-properties flags before any calculation
                // runs.
                _model.getFirstObject<ISubstanceManager>().ClearUsedPropertiesFlag();

                using (var cts = new CancellationTokenSource())
                using (var dialog = ParallelProgressDialog.ShowDialog("Расчёт...", cts.Cancel))
                using (var progress = ParallelProgressDialog.NewProgress("", taskCount))
                {
                    progress.IsTaskbarProgress = true;
                    if (enabledBuildings.Any())
                    {
                        progress.Caption = "Здания...";
                        // The one-second pauses give the progress dialog time to show each
                        // caption.
                        await Task.Delay(1000);

                        foreach (var building in enabledBuildings)
                        {
                            // Cancellation is checked before each item, so the item already
                            // running finishes and the rest are skipped.
                            if (cts.Token.IsCancellationRequested)
                                break;

                            // Each item is awaited before the next one starts, so the shared
                            // exceptions list gets no concurrent adds from these tasks.
                            await Task.Run(delegate { building.UpdateCategory(exceptions, cts.Token); });
                            progress.Inc(1);

                        }
                    }

                    if (enabledInstallations.Any())
                    {
                        progress.Caption = "Наружные установки...";
                        await Task.Delay(1000);
                        foreach (var outInst in enabledInstallations)
                        {
                            if (cts.Token.IsCancellationRequested)
                                break;
                            await Task.Run(delegate { CalculateOutdoor(outInst, exceptions, cts.Token); });
                            progress.Inc(1);
                        }
                    }
                    await Task.Delay(1000);
                }

                (_model as CCategoriesModel).IsCalculated = true;

                if (exceptions.Any())
                {
                    if ((new ExceptionsDialog(exceptions)).ShowDialog() == true)
                    {
                        // Re-runs only if the user closed the error dialog with true and then
                        // answered Yes. The return skips this call's refresh message, because the
                        // new run sends its own.
                        if (MessageBox.Show("Повторить расчёт?", "FireCategories", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            (_model as CCategoriesModel).ResetCategories();
                            execute(query);
                            return;
                        }
                    }
                }
            }

            // Посылаем сообщение об окончании вычислений.
            MessageBus.sendMessage((int)MessageCode.UPDATE_ALL_VIEWS, null);
        }

        /// <summary>
        /// Проверяет все состояния объектов в расчёте на корректность: полной объём и масса не могут быть меньше рабочих.
        /// </summary>
        private bool CheckApparatesFullVolume()
        {
            // Keeps enabled loadings that stand alone, and loadings under a composite only when
            // CheckComposite finds the composite placed somewhere.
            List<ISingleSubstanceLoading> loadings = new List<ISingleSubstanceLoading>();

            foreach (var loading in _model.getObjectsCast<ISingleSubstanceLoading>())
            {
                if (loading.IsEnabled)
                {
                    var composite = loading.getParent() as ICompositeLoading;
                    if (composite != null)
                    {
                        if (CheckComposite(composite))
                        {
                            loadings.Add(loading);
                        }
                    }
                    else
                    {
                        loadings.Add(loading);
                    }

                }
            }

            // Lazy filter that looks at liquid and liquefied-gas loadings only. It flags one when
            // both V and FullVolume are double properties and FullVolume is smaller, e.g. V = 10
            // and FullVolume = 5 is flagged.
            IEnumerable<ISingleSubstanceLoading> loadingsByVolume = loadings.Where(l =>
            {
                if (l is ILiquidLoading || l is ILiquefiedGasLoading)
                {
                    if (l.getProperty("V") is CDoubleProperty vp)
                    {
                        if (l.getProperty("FullVolume") is CDoubleProperty vpf)
                        {
                            if (vpf.getValue() < vp.getValue())
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            });

            if (loadingsByVolume.Any())
            {
                // Each offender is named by its parent-chain names joined with ". ". The names are
                // sorted and then joined by ";" and a new line.
                string names = string.Join(";" + Environment.NewLine, from l in loadingsByVolume
                                                                           select string.Join(". ", from x in l.GetParentObjectsChain() select x.Name) into x
                                                                           orderby x ascending
                                                                           select x);

                MessageBox.Show("Полный объём во всех аппаратах не может быть меньше, чем объём одного аппарата, см.:" + "\n" + names + ".", telrara.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // Same test as above for Mdust against FullMdust, but for every kept loading, whatever
            // its type. It runs only after the volume check found nothing.
            IEnumerable<ISingleSubstanceLoading> loadingsByDustMass = loadings.Where(l =>
            {
                if (l.getProperty("Mdust") is CDoubleProperty vp)
                {
                    if (l.getProperty("FullMdust") is CDoubleProperty vpf)
                    {
                        if (vpf.getValue() < vp.getValue())
                        {
                            return true;
                        }
                    }
                }

                return false;
            });

            if (loadingsByDustMass.Any())
            {
                string names = string.Join(";" + Environment.NewLine, from l in loadingsByDustMass
                                                                           select string.Join(". ", from x in l.GetParentObjectsChain() select x.Name) into x
                                                                           orderby x ascending
                                                                           select x);

                MessageBox.Show("Полная масса пыли во всех аппаратах не может быть меньше массы пыли в одном аппарате, см.:" + "\n" + names + ".", telrara.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // True when some enabled container that uses the composite has an IPlacement parent,
            // either directly or through a chain of nested composites.
            static bool CheckComposite(ICompositeLoading composite)
            {
                var containers = composite.UsingContainers.Where(x => x.IsEnabled);

                return containers.Any(x => x.getParent() is IPlacement)
                    || containers.Select(x => x.getParent() as ICompositeLoading).Where(x => x != null).Any(x => CheckComposite(x));
            }

            return true;
        }

        /// <summary>
        /// Проверяет все помещения среди активных зданий на наличие циклических ссылок на обслуживаемые помещения.
        /// </summary>
        /// <returns>True - если ссылки корректны</returns>
        private bool CheckCyclicalLinks()
        {
            // Rooms come from GetEnabledRooms of each building returned by the model.
            IEnumerable<IRoom> rooms = _model.getObjectsCast<IBuilding>().SelectMany(b => b.GetEnabledRooms());
            // A ventilation room needs served rooms only when the user set no category, the list
            // is marked required, and none of its served rooms is enabled.
            IEnumerable<IRoom> roomsHaveNoServedRoomsList = rooms.Where(r => r.CategoryByUser == TRoomCategory.rcUnknown && r.RoomFeature.IsVentilationRoom() && r.IsServedRoomsListRequired && !r.RoomsThatVentilationExtractingFrom.Select(kv => kv.Value as IRoom).Where(b => b.IsEnabled).Any());

            if (roomsHaveNoServedRoomsList.Any())
            {
                string message = "У следующих венткамер не указаны обслуживаемые ими помещения:";
                foreach (var badRoom in roomsHaveNoServedRoomsList)
                {
                    message += "\n" + badRoom.getParent().Name + ". " + badRoom.Name;
                }

                MessageBox.Show(message, telrara.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // links collects the cycle path. visited stops the search from entering a room twice
            // for the same root.
            Stack<IRoom> links = new Stack<IRoom>();
            HashSet<IRoom> visited = new HashSet<IRoom>();

            // Depth-first search along served-room links that only follows uncategorised
            // ventilation rooms. Rooms are pushed as the recursion unwinds, so the top of the
            // stack is the root's first neighbour. For A -> B -> A, B is checked and then A
            // matches the root; A is pushed, then B, and the message reads "A -> B -> A".
            bool isHaveLinkToRoot(IRoom cur, IRoom root, Stack<IRoom> linkList)
            {
                // Returns false for a room already reached from this root, so the search ends even
                // on loops that do not pass through the root.
                if (!visited.Add(cur))
                    return false;

                if (cur.CategoryByUser == TRoomCategory.rcUnknown && cur.RoomFeature.IsVentilationRoom())
                {
                    foreach (var servedRoom in cur.RoomsThatVentilationExtractingFrom.Select(kv => kv.Value as IRoom).Where(r => r.IsEnabled))
                    {
                        // The root is compared before recursing, because the root is already in
                        // visited and recursing into it would return false.
                        if (servedRoom == root || isHaveLinkToRoot(servedRoom, root, linkList))
                        {
                            linkList.Push(servedRoom);
                            return true;
                        }
                    }
                }

                return false;
            }

            foreach (var room in rooms)
            {
                // Visited rooms are cleared for each root, so each room is tested as the start of
                // its own cycle.
                visited.Clear();
                if (isHaveLinkToRoot(room, room, links))
                {
                    // Stack enumeration runs from top to bottom, which gives the path in forward
                    // order after the root.
                    string message = room.Name + " -> " + string.Join(" -> ", from r in links select r.Name);
                    MessageBox.Show("Среди помещений, обслуживаемых венткамерами, обнаружена циклическая ссылка: " + "\n" + message, telrara.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Расчёт категории и класса ПУЭ наружной установки
        /// </summary>
        /// <param name="outInst">объект расчёта</param>
        /// <param name="exceptions">список ошибок</param>
        /// <param name="cancellationToken">токен отмены</param>
        private void CalculateOutdoor(IOutdoorInstallation outInst, List<Exception> exceptions, CancellationToken cancellationToken)
        {
            // Cancellation is checked before each of the two steps, so a cancel between them skips
            // UpdateClassPUE.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            try
            {
                outInst.UpdateCategory();
            }
            catch (Exception ex)
            {
                // A failing UpdateCategory is recorded, and UpdateClassPUE still runs afterwards,
                // so one installation can add two errors.
                exceptions.Add(ex);
            }
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            try
            {
                outInst.UpdateClassPUE();
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }            
        }

    }
}
