namespace Sylavex.ProjectManagement.Projects;

/// <summary>职称等级: the title levels the settlement counts apart; any other level counts as other.</summary>
public enum TitleLevels
{
    教高,
    高级,
    中级,
    助理,
}
