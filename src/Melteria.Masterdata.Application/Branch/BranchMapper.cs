/*
 * Converts branch data between the shapes used by the application layer: stored branch entities
 * become response DTOs, and incoming create, update and list-filter DTOs become argument objects
 * for the domain layer. Each conversion is an extension method, and the larger ones hand nested
 * items such as additional info, working times, default coverage, responsible users and rooms to
 * the smaller mappers below. Working times travel as "hh:mm" strings in DTOs and as TimeSpan
 * values inside the domain, so this class formats them on the way out and parses them on the way
 * in.
 */
using Melteria.Masterdata.Args.Branch;
using Melteria.Masterdata.Args.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.Branch
{
    public static class BranchMapper
    {
        /// <summary>
        /// Builds the full response DTO. Every nested collection is projected into a new list, so
        /// the DTO holds no live entity collections. The IP value objects are flattened to their
        /// bare address values. DefaultCoverage is the only nested value checked for null here, and
        /// a missing coverage stays null in the DTO.
        /// </summary>
        public static BranchDto ToBranchDto(this BranchEntity source)
        {
            return new BranchDto(
                source.Id,
                source.Code,
                source.Name,
                source.SecondaryLanguageName,
                source.Description,
                source.IsActive,
                source.Address,
                source.IntegrationCode,
                source.MapsLocation,
                source.AdditionalInfo.Select(x => x.ToBranchAdditionalInfoDto()).ToList(),
                source.PacsRouterRealIPs.Select(x=>x.PacsRouterRealIP).ToList(), 
                source.PacsRouterLocalIPs.Select(x => x.PacsRouterLocalIP).ToList(),
                source.PacsRouterAEtitle,
                source.DefaultCoverage == null? null: source.DefaultCoverage.ToBranchDefaultCoverageDto(),
                source.ResponsiblePersonals.Select(x=>x.ToBranchLocalUserDto()).ToList(),
                source.WorkingTimes.Select(w => w.ToBranchWorkingTimeDto()).ToList()
            );
        }

        /// <summary>
        /// Copies only the list-filter fields, including the user id filter, into the query
        /// arguments. No coordinates or working times are involved here.
        /// </summary>
        public static BranchCreateFilteredQueryArgs ToBranchCreateFilteredQueryArgs(this BranchGetListDto source)
        {
            return new BranchCreateFilteredQueryArgs
            {
                Code = source.Code,
                Name = source.Name,
                SecondaryLanguageName = source.SecondaryLanguageName,
                Description = source.Description,
                IsActive = source.IsActive,

                Address = source.Address,

                PacsRouterRealIP = source.PacsRouterRealIP,
                PacsRouterLocalIP = source.PacsRouterLocalIP,
                PacsRouterAEtitle = source.PacsRouterAEtitle,

                ResponsiblePersonal = source.ResponsiblePersonal,
                UserIds = source.UserIds,
            };
        }

        /// <summary>
        /// Uses the same field mapping as ToCreateBranchArgs but carries no id. The two DTO
        /// coordinates are combined into one GeoLocation. A null WorkingTimes list stays null
        /// instead of becoming an empty list, so callers can tell "not sent" apart from "sent
        /// empty".
        /// </summary>
        public static UpdateBranchArgs ToUpdateBranchArgs(this CreateUpdateBranchDto source)
        {
            var updateBranchArgs = new UpdateBranchArgs
            {
                Code = source.Code,
                Name = source.Name,
                SecondaryLanguageName = source.SecondaryLanguageName,
                Description = source.Description,
                IsActive = source.IsActive,

                Address = source.Address,

                PacsRouterRealIP = source.PacsRouterRealIP,
                PacsRouterLocalIP = source.PacsRouterLocalIP,
                PacsRouterAEtitle = source.PacsRouterAEtitle,

                IntegrationCode = source.IntegrationCode,

                MapsLocation = new GeoLocation(source.Latitude, source.Longitude),

                WorkingTimes =
                    source.WorkingTimes == null ?
                    null : source.WorkingTimes.ToBranchWorkingTimes(),

            };
            return updateBranchArgs;
        }

        /// <summary>
        /// The id comes from the caller, so the caller decides the new branch's identity before the
        /// entity exists. The rest matches ToUpdateBranchArgs.
        /// </summary>
        public static CreateBranchArgs ToCreateBranchArgs(this CreateUpdateBranchDto source, Guid id)
        {
            var createBranchArgs = new CreateBranchArgs
            {
                Id = id,

                Code = source.Code,
                Name = source.Name,
                SecondaryLanguageName = source.SecondaryLanguageName,
                Description = source.Description,
                IsActive = source.IsActive,

                Address = source.Address,

                PacsRouterRealIP = source.PacsRouterRealIP,
                PacsRouterLocalIP = source.PacsRouterLocalIP,
                PacsRouterAEtitle = source.PacsRouterAEtitle,

                IntegrationCode = source.IntegrationCode,

                MapsLocation = new GeoLocation(source.Latitude, source.Longitude),

                WorkingTimes =
                    source.WorkingTimes == null ?
                    null : source.WorkingTimes.ToBranchWorkingTimes(),
            };
            return createBranchArgs;
        }

        public static BranchAdditionalInfoDto ToBranchAdditionalInfoDto(
            this BranchAdditionalInfoValueObject source)
        {
            var dto = new BranchAdditionalInfoDto(
                source.BranchId,
                source.BranchCode,
                source.AdditionalInfoTypeId,
                source.AdditionalInfoTypeName,
                source.AdditionalInfoValue,
                source.ValidationRegex,
                source.Obligatoriness
                );
            return dto;
        }

        /// <summary>
        /// The custom format "hh\:mm" prints only the hours component, from 0 to 23, and the
        /// minutes. Days are dropped, so 1.02:30 prints as "02:30". The colon must be escaped with
        /// a backslash in a TimeSpan custom format.
        /// </summary>
        public static BranchWorkingTimeDto ToBranchWorkingTimeDto(this BranchWorkingTimeValueObject source)
        {
            var dto = new BranchWorkingTimeDto(
                source.BranchId,
                source.BranchCode,
                source.Day,
                source.Start.ToString(@"hh\:mm"),
                source.End.ToString(@"hh\:mm")
                );
            return dto;
        }

        /// <summary>
        /// Parses the DTO's string times into tuples for the domain arguments. A time that fails to
        /// parse does not raise an error and becomes TimeSpan.Zero instead.
        /// </summary>
        public static List<(byte day, TimeSpan start, TimeSpan end)> ToBranchWorkingTimes(this List<BranchWorkingTimes> branchWorkingTimes)
        {
            return branchWorkingTimes.Select(bt =>
            {
                var parsedStart = TimeSpan.TryParse(bt.Start, out var start);
                var parsedEnd = TimeSpan.TryParse(bt.End, out var end);
                // For example, Start "08:30" with End "abc" gives (day, 08:30:00, 00:00:00). The
                // day value is passed through unchecked.
                return (day: bt.Day, start: parsedStart ? start : TimeSpan.Zero, end: parsedEnd ? end : TimeSpan.Zero);
            }).ToList();
        }

        public static BranchDefaultCoverageDto ToBranchDefaultCoverageDto(
            this BranchDefaultCoverageValueObject source)
        {
            var dto = new BranchDefaultCoverageDto(
                source.ProviderId,
                source.ProviderCode,
                source.ProviderName,
                source.CoveragePlanId,
                source.CoveragePlanCode,
                source.CoveragePlanName
                );
            return dto;
        }

        public static BranchLocalUserDto ToBranchLocalUserDto(
            this BranchLocalUserValueObject source)
        {
            var dto = new BranchLocalUserDto(
                source.UserId,
                source.UserName
                );
            return dto;
        }

        /// <summary>
        /// A null WorkingTimes on the branch gives an empty list rather than null. The rooms list
        /// is mapped as given, so callers must pass a non-null list.
        /// </summary>
        public static BranchRoomWorkingHoursDto ToBranchRoomWorkingHoursDto(this BranchEntity branch, List<Melteria.Masterdata.Room.RoomEntity> rooms)
        {
            return new BranchRoomWorkingHoursDto(
                branch.Id,
                branch.Code,
                branch.Name,
                branch.IsActive,
                branch.WorkingTimes?
                    .Select(x => x.ToBranchWorkingHoursDto()).ToList() ?? new List<BranchWorkingHoursDto>(),
                rooms.Select(r => r.ToRoomWorkingHoursDto()).ToList()
            );
        }
        /// <summary>
        /// Produces the same values and "hh:mm" format as ToBranchWorkingTimeDto, but into the DTO
        /// type used by the branch-and-rooms working-hours response.
        /// </summary>
        public static BranchWorkingHoursDto ToBranchWorkingHoursDto(this BranchWorkingTimeValueObject source)
        {
            var dto = new BranchWorkingHoursDto(
                source.BranchId,
                source.BranchCode,
                source.Day,
                source.Start.ToString(@"hh\:mm"),
                source.End.ToString(@"hh\:mm")
                );
            return dto;
        }

        /// <summary>
        /// As with branches, a room with null WorkingTimes maps to an empty slot list.
        /// </summary>
        public static RoomWorkingHoursDto ToRoomWorkingHoursDto(this Melteria.Masterdata.Room.RoomEntity room)
        {
            return new RoomWorkingHoursDto(
                room.Id,
                room.Code,
                room.Name,
                room.IsActive,
                room.WorkingTimes?
                    .Select(x => x.ToRoomTimeSlotDto()).ToList() ?? new List<RoomTimeSlotDto>()
            );
        }
        /// <summary>
        /// Formats room slots with the same "hh:mm" rule as the branch working times, so branch
        /// hours and room hours compare as like strings.
        /// </summary>
        public static RoomTimeSlotDto ToRoomTimeSlotDto(this Melteria.Masterdata.Room.RoomWorkingTimeValueObject source)
        {
            var dto = new RoomTimeSlotDto(
                source.RoomId,
                source.RoomCode,
                source.Day,
                source.Start.ToString(@"hh\:mm"),
                source.End.ToString(@"hh\:mm")
                );
            return dto;
        }
    }
}
