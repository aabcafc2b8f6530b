/*
 * Drives the multi-select object tree. It registers a list of object class names, keeps a search
 * box that is cleared when the model is cleared, and sorts nodes with
 * CategoriesTreeNodeObjectComparer. It also reorders ordered objects by drag and drop: a drop
 * finds the target node, moves each dragged object next to it, renumbers the Order values of the
 * affected siblings from 1, and then refreshes the tree with update.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Controls;
using telrara.Executors;
using telrara.Info;
using telrara.Model;
using telrara.Objects;
using telrara.Utils;
using telrara.Utils.Tree;
using telrara.Views;
using categories.BaseClasses;
using categories.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TreeViewMultiSelect;
using TreeViewMultiSelect.ViewModel;

namespace categories.Views
{
    public class cydetraObjectsTreeView : CTreeViewMultiSelect
    {
        private IComparer<CTreeItem> _objectComparer;
        private TextBox _tbSearchObject;

        public override void initialize()
        {
            base.initialize();
            addComponentName("trvObjects");
            addComponentName("txtSearch");

            setCreateContextMenuQueryCode((int)CategoriesQueryCode.CREATE_OBJECT_TREE_CONTEXT_MENU);

            MessageBus.subscribeToMessage((int)MessageCode.ON_AFTER_MODEL_CLEAR, (arg) => ClearTextboxSearch());

            addClassName("CBuilding");
            addClassName("CBlock");
            addClassName("CRoom");
            addClassName("CPlacement");

            addClassName("CGasLoading");
            addClassName("CLiquefiedGasLoading");
            addClassName("CLiquidLoading");
            addClassName("CDustLoading");
            addClassName("CSolidLoading");
            addClassName("CNonburnableLoading");
            addClassName("CCompositeLoadingContainer");

            addClassName("CInPipelineGas");
            addClassName("CInPipelineLiquid");
            addClassName("CInPipelineDust");
            addClassName("COutPipelineGas");
            addClassName("COutPipelineLiquid");
            addClassName("CEvaporationSurface");
            addClassName("COutdoorInstallationGas");
            addClassName("COutdoorInstallationLiquefiedGas");
            addClassName("COutdoorInstallationLiquid");
            addClassName("COutdoorInstallationDust");
            addClassName("COutdoorInstallationSolid");
            addClassName("CNonburnableOutdoor");
            addClassName("CCustomChart");

            addClassName("CSubstanceManager");
            addClassName("CSingleGas");
            addClassName("CMixtureGas");
            addClassName("CSingleLiquid");
            addClassName("CMixtureLiquid");
            addClassName("CSolid");
            addClassName("CDust");

            addClassName("CCompositeLoadingManager");
            addClassName("CCompositeLoading");
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void linkWithControl(object control)
        {
            // The base links its own controls first; a TextBox passed here is kept as the search
            // box so it can be cleared later.
            base.linkWithControl(control);
            TextBox? text_box = control as TextBox;
            if(text_box is not null)
                _tbSearchObject = text_box;
        }

        private void ClearTextboxSearch()
        {
            // The write is posted to the text box's dispatcher, so the clear runs on that
            // control's thread.
            _tbSearchObject?.Dispatcher.BeginInvoke(new Action(() => _tbSearchObject.Text = String.Empty));
        }

        protected override bool CanDragObject(object drag_object)
        {
            // Only ordered objects can be dragged, because a drop only rewrites Order values.
            if( drag_object is IOrderedObject)
                return true;
            return false;
        }

        protected override void onTrvDrop(object sender, DragEventArgs e)
        {
            base.onTrvDrop(sender, e);

            // The drop is handled only when it carries an IObject in telraraObjectFormat and lands
            // on a node whose view model has a non-null Tag. Otherwise only the base handling
            // happens.
            IObject? w_drag = e.Data.GetData("telraraObjectFormat") as IObject;
            if( w_drag is null )
                return;
            FrameworkElement? element = e.OriginalSource as FrameworkElement;
            if( element is null )
                return;
            TreeItemViewModel? model = element.DataContext as TreeItemViewModel;
            if( model is null )
                return;
            IObject drag_target = model.Tag;
            if( drag_target is null )
                return;

            // Если тащим на нижнюю позицию то делаем как бы тащим на элемент ниже
            int bottom_index_append = 0;
            if( w_drag == drag_target )
                return;
            // A drop below a node that has a parent looks for a sibling whose Order is one
            // greater. If there is one, it becomes the target and the items go above it; if not,
            // an offset of 1 places them right after the target. For example, a drop below Order 2
            // when Order 3 exists becomes a drop above Order 3.
            if( model.InsertSelectionMarkerPosition == VerticalAlignment.Bottom )
            {
                if( drag_target.getParent() is not null)
                {
                    bottom_index_append = 1;
                    IOrderedObject? ordered = drag_target as IOrderedObject;
                    if( ordered is not null )
                    {
                        foreach( IObject target_child in drag_target.getParent().getChildsCast<IObject>() )
                        {
                            IOrderedObject? child_ordered = target_child as IOrderedObject;
                            if( child_ordered is not null && ordered.Order + 1 == child_ordered.Order )
                            {
                                drag_target = target_child;
                                bottom_index_append = 0;
                                break;
                            }
                        }
                    }
                }
            }

            List<IObject>? drag_objects = null;
            // A group keeps only its ordered members, sorted by Order and then by name. The list
            // is reversed so the highest Order moves first.
            CGroupObject? gr = w_drag is not null ? w_drag as CGroupObject : null;
            if( gr is not null )
            {
                drag_objects = new List<IObject>(gr.getObjects());
                drag_objects.RemoveAll(x => x is not IOrderedObject);
                drag_objects.Sort((a, b) =>
                {
                    int aa = ((IOrderedObject)a).Order;
                    int bo = ((IOrderedObject)b).Order;
                    if( aa == bo )
                        return a.getName().CompareTo(b.getName());
                    else if( aa > bo )
                        return 1;
                    else
                        return -1;
                });
                drag_objects.Reverse();
            }
            else
                drag_objects = new List<IObject>() { w_drag };

            // Each moved item becomes the next target with no offset, so the next item lands right
            // above it and the group ends up in ascending order. For example, members with Order 3
            // and 5 dropped above Order 1 are moved 5 first, then 3, giving 3, 5, 1.
            for( int i = 0; i < drag_objects.Count; ++i )
            {
                MoveOrderedObject(drag_target, drag_objects[i], bottom_index_append);
                drag_target = drag_objects[i];
                bottom_index_append = 0;
            }
            update();
        }

        private void MoveOrderedObject(IObject destinationObject, IObject obj, int bottom_index_append)
        {
            // Objects with different parents are left untouched, so a drop never moves an object
            // to another parent.
            if( destinationObject.getParent() == obj.getParent() )
            {
                IOrderedObject? ordered = obj as IOrderedObject;
                if( ordered is not null )
                {
                    IOrderedObject? target_ordered = destinationObject as IOrderedObject;
                    if( target_ordered is not null )
                    {
                        // Buildings and outdoor installations are reordered among every such
                        // object in the model; any other object only among the ordered children of
                        // its parent.
                        List<IOrderedObject> children = (obj is IBuilding) ?
                            (_model.getObjectsCast<IBuilding>().Cast<IOrderedObject>().ToList()) : ((obj is IOutdoorInstallation) ?
                             _model.getObjectsCast<IOutdoorInstallation>().Cast<IOrderedObject>().ToList() : obj.getParent().getChildsCast<IOrderedObject>());
                        children.Sort(new CCommonFunctions.DefaultOrderedObjectsComparer<IOrderedObject>());

                        int target_idx = children.IndexOf(target_ordered);
                        int idx = children.IndexOf(ordered);
                        children.Remove(ordered);
                        // Removing the dragged item shifts later items left, so a target after it
                        // moves down one index.
                        if( idx < target_idx )
                            target_idx--;
                        target_idx += bottom_index_append;
                        // Clamping keeps an insert after the last item in range. For example, with
                        // A,B,C,D and A dropped below D: target is 3, A is at 0, the shift makes
                        // it 2, the offset adds 1 to give 3, and A goes to the end.
                        target_idx = Math.Min(target_idx, children.Count);
                        children.Insert(target_idx, ordered);

                        // Renumbering from 1 rewrites every Order in the list, so gaps and
                        // duplicates disappear.
                        for( int i = 0; i < children.Count; ++i )
                            children[i].Order = i + 1;
                    }
                }
            }
        }

        protected override IComparer<CTreeItem> GetTreeNodeObjectComparer()
        {
            // The comparer is created on first request and reused after that.
            if( _objectComparer is null)
                _objectComparer = new CategoriesTreeNodeObjectComparer();
            return _objectComparer;
        }
    }
}
