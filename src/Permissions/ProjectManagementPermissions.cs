/*
 * Permission names for this module, where each name extends its parent. For example, Create is
 * "ProjectManagement.SettleAssignmentStaff.Create".
 */
namespace Sylavex.ProjectManagement.Permissions;

public static class ProjectManagementPermissions
{
    public const string GroupName = "ProjectManagement";

    public static class SettleAssignmentStaff
    {
        public const string Default = GroupName + ".SettleAssignmentStaff";
        public const string Create = Default + ".Create";
        public const string Update = Default + ".Update";
        public const string Delete = Default + ".Delete";
    }
}
