/*
 * Extension methods turn local user entities and their log entries into DTOs, passing each field
 * by named constructor argument so every value lands on its matching parameter.
 */
using System;
using Melteria.Masterdata.BodyPart;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.LocalUser
{
    public static class LocalUserMapper
    {
        /// <summary>
        /// Roles and ExtensionNumber go through as they are, with no lookup or formatting here.
        /// </summary>
        public static LocalUserDto ToLocalUserDto(this LocalUserEntity input)
        {
            return new LocalUserDto(
                id: input.Id,
                userName: input.UserName,
                name: input.Name,
                surname: input.Surname,
                email: input.Email,
                phoneNumber: input.PhoneNumber,
                isActive: input.IsActive,
                roles: input.Roles,
                extensionNumber: input.ExtensionNumber
            );
        }

        /// <summary>
        /// The log DTO takes UserId, the user the entry is about, plus who created the entry, the
        /// action with its description and when it was created.
        /// </summary>
        public static LocalUserLogDto ToLocalUserLogDto(this LocalUserLog input)
        {
            return new LocalUserLogDto(
                userId: input.UserId,
                userName: input.UserName,
                name: input.Name,
                surname: input.Surname,
                email: input.Email,
                phoneNumber: input.PhoneNumber,
                isActive: input.IsActive,
                creatorId: input.CreatorId,
                creatorUserName: input.CreatorUserName,
                action: input.Action,
                actionDescription: input.ActionDescription,
                creationTime: input.CreationTime
            );
        }
    }
}
