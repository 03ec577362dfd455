/*
 * Extension methods on HttpClient create projects, staff, assignments and bookings by posting a
 * create DTO and returning the deserialized reply, alongside a generator of unique names. Tests
 * chain them: a project's Id goes into AssignmentAsync, and the returned assignment and staff go
 * into BookAsync, which takes the project id from the assignment.
 */
using Sylavex.ProjectManagement.SettleAssignments.Dtos;
using Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Sylavex.ProjectManagement.SettleStaffs.Dtos;

namespace Sylavex.ProjectManagement.Tests;

/// <summary>Rows made through the services' own create endpoints.</summary>
public static class TestData
{
    /// <summary>
    /// Appends the first 8 of the 32 hex digits of a fresh GUID's "N" form, so Unique(".") gives
    /// "." plus 8 hex digits.
    /// </summary>
    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    public static Task<SettleProjectDto> ProjectAsync(this HttpClient client, CreateUpdateSettleProjectDto input) =>
        client.PostAsync<SettleProjectDto>("/api/app/settle-project", input);

    /// <summary>
    /// Staff made here are always marked working. The title defaults to "高级" and the company to
    /// none.
    /// </summary>
    public static Task<SettleStaffDto> StaffAsync(this HttpClient client, string name, string titleLevel = "高级", Guid? companyId = null) =>
        client.PostAsync<SettleStaffDto>("/api/app/settle-staff",
            new CreateUpdateSettleStaffDto { Name = name, TitleLevel = titleLevel, CompanyId = companyId, FlagWorking = true });

    /// <summary>
    /// The name is always "Assignment " plus the number, so two assignments of one project differ
    /// only by the number passed, such as "A1" and "A2".
    /// </summary>
    public static Task<SettleAssignmentDto> AssignmentAsync(this HttpClient client, Guid projectId, string number = "A1", string cascadeId = null) =>
        client.PostAsync<SettleAssignmentDto>("/api/app/settle-assignment",
            new CreateUpdateSettleAssignmentDto { ProjectId = projectId, Number = number, Name = "Assignment " + number, CascadeId = cascadeId });

    /// <summary>Books the staff member on the assignment for the days of the mask (bit 0 = day 1).</summary>
    public static Task<SettleAssignmentStaffDto> BookAsync(this HttpClient client, SettleAssignmentDto assignment, SettleStaffDto staff,
        int year, int month, int mask, string cascadeId = null) =>
        client.PostAsync<SettleAssignmentStaffDto>("/api/app/settle-assignment-staff", new CreateUpdateSettleAssignmentStaffDto
        {
            ProjectId = assignment.ProjectId, AssignmentId = assignment.Id, StaffId = staff.Id, StaffName = staff.Name,
            Year = year, Month = month, LogAssignment = mask, CascadeId = cascadeId,
        });
}
