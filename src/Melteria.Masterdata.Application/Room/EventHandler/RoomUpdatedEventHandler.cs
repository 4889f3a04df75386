/*
 * Reacts to a local room-updated event by copying the room's current code and name into the room
 * value objects held by modalities. The room is reloaded by the Id in the event, so the latest
 * stored values are used rather than data carried in the event. Failures at either step are logged
 * as critical and end processing without an exception. The manager services are resolved lazily
 * through the service provider each time they are used.
 */
using Melteria.Masterdata.Args.Modality;
using Melteria.Masterdata.LocalEventArgs;
using Melteria.Masterdata.Modality;
using Melteria.Masterdata.Room.EventHandler;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.EventBus;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.Room.EventHandler
{
    public class RoomUpdatedEventHandler : LocalEventHandlerBase<RoomUpdatedEventHandler, RoomUpdatedLocalEto>
    {
        private ModalityManager _modalityManager => LazyServiceProvider.LazyGetRequiredService<ModalityManager>();
        private RoomManager _roomManager => LazyServiceProvider.LazyGetRequiredService<RoomManager>();

        /// <summary>
        /// The UnitOfWork attribute runs the room read and the modality update inside one ABP unit
        /// of work.
        /// </summary>
        [UnitOfWork]
        public override async Task ProcessEventAsync(RoomUpdatedLocalEto eventData, string tenantName)
        {

            var room = await _roomManager.GetAsync(eventData.RoomId);

            // If the room cannot be found, nothing is updated; the errors are logged and the
            // handler returns.
            if (room.IsFailed)
            {
                Logger.LogCritical("Unable to Find Room Entity With Id: {id}, The Following Errors were Detected: {errors}", eventData.RoomId, room.Errors);
                return;
            }
            // The args carry the room's Id, Code and Name, which are the values the modality side
            // keeps for the room.
            var valueObjectArgs = new ModalityValueObjectArgs
            {
                Id = eventData.RoomId,
                Code = room.Value.Code,
                Name = room.Value.Name
            };
            // Update RoomValueObject in ModalityManager

            var result = await _modalityManager
                    .UpdateRoomValueObjectAsync(valueObjectArgs);

            if (result.IsFailed)
            {
                Logger.LogCritical("Unable to Update Modality Room Rooms, The Following Errors were Detected: {errors}, Room: {Room}, Handler: {handler}",
                    result.Errors, nameof(RoomUpdatedEventHandler), nameof(HandleEventAsync));
                return;
            }

            Logger.LogInformation("Modality Room Rooms Value Object Updated {Room}",
                nameof(RoomUpdatedEventHandler));


        }


        /// <summary>
        /// Adds the tenant and room Ids to the base scope values for logging. Dictionary.Add throws
        /// if the base already supplies either key.
        /// </summary>
        protected override Dictionary<string, string> GetScopeInformation(RoomUpdatedLocalEto eventData)
        {
            var dictionary = base.GetScopeInformation(eventData);

            dictionary.Add("TenantId", eventData.TenantId.ToString());
            dictionary.Add("RoomId", eventData.RoomId.ToString());

            return dictionary;
        }
    }
}
