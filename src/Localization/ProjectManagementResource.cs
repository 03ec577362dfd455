namespace Sylavex.ProjectManagement.Localization;

/// <summary>The localization resource of this module.</summary>
public class ProjectManagementResource
{
}
