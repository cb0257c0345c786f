/*
 * Maps each PermissionLevel value to its display text: READ-WRITE, READ-ONLY or FULL ACCESS.
 */
using System;

namespace Pridanor.Agent.Core.Models
{
    public static class PermissionLevelExtensionMethods
    {
        public static string GetPermissionLevel(this PermissionLevel permissionLevels)
        {
            switch (permissionLevels)
            {
                case PermissionLevel.ReadWrite:
                    return "READ-WRITE";
                case PermissionLevel.ReadOnly:
                    return "READ-ONLY";
                case PermissionLevel.FullAccess:
                    return "FULL ACCESS";
                // Any other value, such as an undefined integer cast to PermissionLevel, throws a
                // plain Exception instead of returning text.
                default:
                    throw new Exception("Permission Level not found");
            }
        }
    }
}
