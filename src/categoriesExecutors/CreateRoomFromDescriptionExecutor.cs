/*
 * The executor handles the room-from-description query. It needs a ParentBlock, opens the
 * description dialog with describeRooms as its callback, and after confirmation adds the returned
 * rooms to the block, refreshes views and focuses the new rooms. describeRooms turns the JSON text
 * into CRoom objects, either full rooms or name-only stubs. It reports build and not-supported
 * errors as a result instead of throwing. addRooms attaches the rooms and their new substances to
 * the model and records them as one undo step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using telrara.Buses;
using telrara.Executors;
using telrara.Info;
using telrara.Model;
using telrara.Objects;

using categories.BaseClasses;
using categories.Controls.Dialogs;
using categories.Info;
using categories.Objects;
using categories.ProjectBuilder;

using FireCat;

namespace categories.Executors
{
    /// <summary>
    /// Добавление помещений по текстовому описанию (CREATE_ROOM_FROM_DESCRIPTION, параметр ParentBlock): окно описания
    /// разбирает текст сервером FireCat, помещения строит ProjectFileBuilder, они добавляются в выбранный блок.
    /// </summary>
    public class CreateRoomFromDescriptionExecutor : CExecutor
    {
        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)CategoriesQueryCode.CREATE_ROOM_FROM_DESCRIPTION);
        }

        public override void execute(IQuery query)
        {
            // Without a parent block the query does nothing and no dialog opens.
            IObject block = query?.getParameter<IObject>("ParentBlock", null);
            if (block == null) return;

            var dialog = new AddRoomFromDescriptionDialog(describeRooms);
            // A cancelled or closed dialog (false or null) leaves the model unchanged.
            if (dialog.ShowDialog() != true) return;

            List<IObject> rooms = addRooms(block, dialog.Rooms);
            MessageBus.sendMessage((int)MessageCode.UPDATE_ALL_VIEWS);
            // Focus is sent only when some room was added. Substances are never focused because
            // addRooms returns rooms only.
            if (rooms.Count > 0) MessageBus.sendQuery((int)QueryCode.FOCUS_OBJECT, "Object", rooms);
        }

        /// <summary>
        /// Разбор описания сервером и построение помещений (с участками и нагрузкой или только по наименованиям).
        /// </summary>
        public static async Task<RoomDescriptionResult> describeRooms(string description, bool namesOnly, CancellationToken cancellationToken)
        {
            try
            {
                string json = await RoomDescriptionServer.DescribeRoomsAsync(description, namesOnly, cancellationToken);
                // namesOnly selects stub parsing, where each stub becomes a room from its name.
                // Otherwise full rooms are built from the batch.
                List<CRoom> rooms = namesOnly
                    ? McpJson.DeserializeStubBatch(json).Rooms.Select(stub => ProjectFileBuilder.BuildRoomStub(stub.ToRoom())).ToList()
                    : McpJson.DeserializeBatch(json).Rooms.Select(ProjectFileBuilder.BuildRoom).ToList();
                // An empty batch is reported as an error, not as a success with zero rooms.
                if (rooms.Count == 0) return new RoomDescriptionResult { ErrorMessage = "В описании не найдено ни одного помещения." };
                return new RoomDescriptionResult { Success = true, Rooms = rooms, NamesOnly = namesOnly, RoomsCount = rooms.Count };
            }
            catch (Exception e) when (e is ProjectBuildException || e is NotSupportedException)
            {
                // Only these two exception types are caught, and any other propagates to the
                // caller. A names-only retry is offered only after a failed full attempt.
                return new RoomDescriptionResult { ErrorMessage = e.Message, CanRetryAsNames = !namesOnly };
            }
        }

        /// <summary>
        /// Помещения - в блок, вещества их нагрузок - в менеджер веществ; добавление отменяется одним шагом.
        /// </summary>
        public List<IObject> addRooms(IObject block, object rooms)
        {
            // The list collects substances and rooms together, so one undo record covers both.
            var added = new List<IObject>();
            IObject substanceManager = _model.getFirstObject<ISubstanceManager>();
            // A null argument or one that is not a CRoom sequence adds nothing.
            foreach (CRoom room in rooms as IEnumerable<CRoom> ?? Enumerable.Empty<CRoom>())
            {
                // A loading substance without a Model is new, so it is placed under the substance
                // manager and added. Substances already in a model are left as they are.
                foreach (CSingleSubstanceLoading loading in room.GetAllChildsCast<CSingleSubstanceLoading>())
                    if (loading.Substance is IObject substance && substance.Model == null)
                    {
                        substance.setParent(substanceManager);
                        _model.addObject(substance, true);
                        added.Add(substance);
                    }
                room.setParent(block);
                // Prepend adds the room itself before its child objects, after it has been
                // attached to the block.
                foreach (IObject o in room.GetAllChildsCast<IObject>().Prepend(room)) _model.addObject(o, true);
                added.Add(room);
            }
            (_model as ITransactionModel)?.SetMemento(added);
            // Only rooms are returned, in the order they were added.
            return added.OfType<IRoom>().Cast<IObject>().ToList();
        }
    }
}
