/*
 * Access tiers ordered by value, from read-only (0) to full access (2).
 */
namespace Pridanor.Agent.Core.Models
{
    public enum PermissionLevel
    {
        ReadOnly = 0,
        ReadWrite = 1,
        FullAccess = 2
    }
}
