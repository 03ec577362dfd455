namespace Sylavex.ProjectManagement.commons;

/// <summary>
/// A row that belongs to a node of the organization tree: CascadeId holds that node's cascade id,
/// which CommonAppService.FilterByCascadeIds matches against the current user's organizations.
/// </summary>
public interface ICascadedId
{
    string CascadeId { get; set; }
}
