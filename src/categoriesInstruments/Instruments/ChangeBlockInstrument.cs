/*
 * Moves selected rooms and blocks into another block, optionally a newly created one, chosen in a
 * dialog. castToParent decides availability from the selection. select gathers the objects (all
 * group members, or the single current object) and shows ChangeBlockDialog. changeBlock then
 * performs the move inside one model transaction.
 */
using telrara.Info;
using telrara.Buses;
using telrara.Executors;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using categories.BaseClasses;
using categories.Controls.Dialogs;
using categories.Properties;
using System.Collections.Generic;
using System.Linq;

namespace categories.Instruments
{
    public class ChangeBlockInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuChangeBlock");
            setToolTip("ChangeBlock");
            setCheckCursor(true);
        }

        protected override IObject castToParent(IObject obj)
        {
            if (obj is CGroupObject groupObj) //////// обработка группового выделения
            {
                var allBlocks = groupObj.getObjects();
                // For a group, every member must be a room or block with a parent, but only the
                // first member's parent is returned.
                var block = GetParentBlock(allBlocks[0]);

                if (allBlocks.Any(x => GetParentBlock(x) is null))
                {
                    return null;
                }
                return block;
            }
            return GetParentBlock(obj);
        }

        public override void select()
        {
            if (!_isEnabled)
                return;
            base.select();

            var objs = new List<IObject>();
            if (getCurrentObject() is CGroupObject objects)
            {
                objs.AddRange(objects.getObjects());
            }
            else
            {
                objs.Add(getCurrentObject());
            }

            var dlg = new ChangeBlockDialog(objs);
            // Only a true dialog result applies the move.
            if (dlg.ShowDialog().Value)
            {
                changeBlock(objs, dlg.SelectedBlock, dlg.IsNewBlockChecked, dlg.NewBlockName);
            }
        }

        /// <summary>
        /// Перемещение объектов в выбранную группу (или в новую группу внутри неё); создание группы и перемещения отменяются одним шагом
        /// </summary>
        internal void changeBlock(List<IObject> objs, IBlock selectedBlock, bool isNewBlockChecked, string newBlockName)
        {
            // When the model is not an ITransactionModel, no mementos are taken, but the moves
            // still happen.
            var transactionModel = _model as ITransactionModel;
            using (CStartTransactionModel.Transaction(_model))
            {
                var block = selectedBlock;

                if (isNewBlockChecked)
                {
                    // The new block comes from a CREATE_OBJECT query. If the query returns no
                    // block, the objects go to the selected block instead.
                    var queryBlock = new CQuery((int)QueryCode.CREATE_OBJECT, "ClassName", "CBlock");
                    MessageBus.sendQuery(queryBlock);
                    IBlock newBlock = queryBlock.getParameter<IBlock>("Object");
                    if (newBlock != null)
                    {
                        // The name is recorded before renaming and the block before re-parenting,
                        // so both changes join the transaction; the new block is nested under the
                        // selected block.
                        transactionModel?.OnMemento(newBlock.getProperty("Name"));
                        newBlock.setName(newBlockName);
                        transactionModel?.OnMemento(newBlock);
                        newBlock.setParent(selectedBlock);
                        block = newBlock;
                    }
                    // добавляем новый блок 
                }

                // Moving a block into itself is refused. The early return still leaves the using
                // scope, which ends the transaction.
                if (objs.Contains(block))
                {
                    return;
                }

                foreach (var obj in objs)
                {
                    // Each object is recorded before its parent changes, so the whole move shares
                    // one transaction.
                    transactionModel?.OnMemento(obj);
                    obj.setParent(block);
                }

                // One property-changed message is sent, naming the target block.
                MessageBus.sendMessage((int)MessageCode.OBJECT_PROPERTY_CHANGED, block);
            }
        }

        /// <summary>
        /// Anything but a room or block has no parent block here; for example, a placement gives
        /// null. For rooms and blocks the direct parent is returned, which may be null.
        /// </summary>
        internal static IObject GetParentBlock(IObject obj)
        {
            if (!(obj is IRoom) && !(obj is IBlock))
                return null;
            return obj.getParent();
        }
    }
}
