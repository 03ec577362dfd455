/*
 * Entity for a company dealt with, keyed by Guid. CascadeId places it in the organization tree so
 * that rows can be filtered by organization.
 */
using Sylavex.ProjectManagement.commons;
using Volo.Abp.Domain.Entities;

namespace Sylavex.ProjectManagement.SettleCompanys;

/// <summary>往来单位: a company dealt with.</summary>
public class SettleCompany : Entity<Guid>, ICascadedId
{
    public string CascadeId { get; set; }

    public string Number { get; set; }
    public string Name { get; set; }
}
