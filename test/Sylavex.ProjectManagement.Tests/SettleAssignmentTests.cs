/*
 * Integration tests for the settle-assignment HTTP API. An assignment takes its cascade and short
 * name from its project. Users outside a cascade get null or empty results. A settled project
 * blocks creating, updating and deleting. Lists are ordered by number descending. Deletes cascade
 * to staff rows, and refresh recomputes head counts, days and the settlement amount from the
 * booked masks. Projects are settled or renamed directly in SQL to set up each case.
 */
using System.Net;
using Sylavex.ProjectManagement.SettleAssignments;
using Sylavex.ProjectManagement.SettleAssignments.Dtos;
using Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Volo.Abp.Application.Dtos;
using Xunit;
using static Sylavex.ProjectManagement.Tests.TestData;

namespace Sylavex.ProjectManagement.Tests;

[Collection("app")]
public class SettleAssignmentTests(AppFixture app)
{
    private const string Api = "/api/app/settle-assignment";
    private HttpClient Admin => app.Admin;

    /// <summary>
    /// Keeps the server's order of ids, so ordering can be asserted directly.
    /// </summary>
    private async Task<Guid[]> IdsAsync(HttpClient client, string query) =>
        (await client.GetAsync<PagedResultDto<SettleAssignmentDto>>($"{Api}?MaxResultCount=1000&{query}")).Items.Select(x => x.Id).ToArray();

    private Task<SettleProjectDto> ProjectAsync(bool settled = false, string cascadeId = null) =>
        Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("AP"), NameShort = Unique("Short"), FlagSettlement = settled, CascadeId = cascadeId });

    [Fact]
    public async Task Create_takes_cascade_and_short_name_from_the_project_and_nothing_is_made_on_a_settled_one()
    {
        var project = await ProjectAsync(cascadeId: ".assignment.");
        var created = await Admin.AssignmentAsync(project.Id);
        // The assignment inherits ".assignment." and the project's NameShort without either being
        // passed in.
        Assert.Equal((".assignment.", project.NameShort), (created.CascadeId, created.ProjectNameShort));

        var settled = await ProjectAsync(settled: true);
        // On a settled project, create answers null and the project lists no assignments.
        Assert.Null(await Admin.AssignmentAsync(settled.Id));
        Assert.Empty(await IdsAsync(Admin, Select(settled.Id)));
    }

    private static string Select(Guid projectId) => "SelectTypes=" + Uri.EscapeDataString($$"""{"ProjectId":"{{projectId}}"}""");

    [Fact]
    public async Task Get_and_update_are_null_outside_the_cascade()
    {
        // The second argument becomes the assignment's Number, checked below as "Before" and
        // "After".
        var assignment = await Admin.AssignmentAsync((await ProjectAsync(cascadeId: ".hidden.")).Id, "Before");
        var user = await app.OrganizationUserAsync(Unique("."), "ProjectManagement.SettleAssignment", "ProjectManagement.SettleAssignment.Update");
        var input = new CreateUpdateSettleAssignmentDto { ProjectId = assignment.ProjectId, Number = "After", CascadeId = assignment.CascadeId };

        // Outside ".hidden.", get and update both return null. The admin still reads "Before"
        // until its own update writes "After".
        Assert.Null(await user.GetAsync<SettleAssignmentDto>($"{Api}/{assignment.Id}"));
        Assert.Null(await user.PutAsync<SettleAssignmentDto>($"{Api}/{assignment.Id}", input));
        Assert.Equal("Before", (await Admin.GetAsync<SettleAssignmentDto>($"{Api}/{assignment.Id}")).Number);
        Assert.Equal("After", (await Admin.PutAsync<SettleAssignmentDto>($"{Api}/{assignment.Id}", input)).Number);
    }

    [Fact]
    public async Task Delete_skips_assignments_outside_the_cascade_with_staff_rows_or_of_a_settled_project()
    {
        var project = await ProjectAsync(cascadeId: ".delete.");
        var outside = await Admin.AssignmentAsync(project.Id, "Outside");
        var withStaff = await Admin.AssignmentAsync(project.Id, "WithStaff");
        await Admin.BookAsync(withStaff, await Admin.StaffAsync("Booked"), 2026, 1, 1);
        var free = await Admin.AssignmentAsync(project.Id, "Free");
        var user = await app.OrganizationUserAsync(Unique("."), "ProjectManagement.SettleAssignment", "ProjectManagement.SettleAssignment.Delete");

        (await user.DeleteAsync($"{Api}/{outside.Id}")).EnsureSuccessStatusCode();
        (await Admin.DeleteAsync($"{Api}/{withStaff.Id}")).EnsureSuccessStatusCode();
        await app.SqlAsync("""UPDATE "SettleProjects" SET "FlagSettlement" = true WHERE "Id" = @p0""", project.Id);
        (await Admin.DeleteAsync($"{Api}/{free.Id}")).EnsureSuccessStatusCode();
        Assert.Equal(3, (await IdsAsync(Admin, Select(project.Id))).Length);

        await app.SqlAsync("""UPDATE "SettleProjects" SET "FlagSettlement" = false WHERE "Id" = @p0""", project.Id);
        (await Admin.DeleteAsync($"{Api}/{free.Id}")).EnsureSuccessStatusCode();
        // With the settlement flag cleared, the free assignment goes. The rest come back by number
        // descending, and "WithStaff" sorts after "Outside".
        Assert.Equal([withStaff.Id, outside.Id], await IdsAsync(Admin, Select(project.Id)));
    }

    [Fact]
    public async Task List_filters_by_cascade_text_and_project_and_orders_by_number_descending()
    {
        var cascade = Unique(".");
        var project = await ProjectAsync(cascadeId: cascade);
        var other = await ProjectAsync();
        var prefix = Unique("N");
        var a1 = await Admin.AssignmentAsync(project.Id, prefix + "-1");
        var a2 = await Admin.AssignmentAsync(project.Id, prefix + "-2");
        var a3 = await Admin.AssignmentAsync(other.Id, prefix + "-3");

        // Numbers end in -3, -2 and -1, so descending order puts a3 first. Filtering by project
        // drops a3, which belongs to the other project.
        Assert.Equal([a3.Id, a2.Id, a1.Id], await IdsAsync(Admin, $"Filter={prefix}"));
        Assert.Equal([a2.Id, a1.Id], await IdsAsync(Admin, $"Filter={prefix}&{Select(project.Id)}"));
        var user = await app.OrganizationUserAsync(cascade, "ProjectManagement.SettleAssignment");
        // The cascade user sees only the project created under its cascade, because the other
        // project has none.
        Assert.Equal([a2.Id, a1.Id], await IdsAsync(user, $"Filter={prefix}"));
        foreach (var route in new[] { "select", "table" })
        {
            var page = await user.GetAsync<PagedResultDto<SettleAssignmentSelectDto>>($"{Api}/{route}?Filter={prefix}&MaxResultCount=1");
            // Both routes report a total of 2 while returning only a2, the highest number.
            Assert.Equal((2, a2.Number), (page.TotalCount, page.Items.Single().Number));
        }
    }

    [Fact]
    public async Task DeleteDelSubordinates_deletes_the_staff_rows_and_the_assignment_itself_when_asked_unless_settled()
    {
        var project = await ProjectAsync();
        var keep = await Admin.AssignmentAsync(project.Id, "Keep");
        var drop = await Admin.AssignmentAsync(project.Id, "Drop");
        var staff = await Admin.StaffAsync("Sub");
        await Admin.BookAsync(keep, staff, 2026, 1, 1);
        await Admin.BookAsync(drop, staff, 2026, 1, 2);
        async Task<int> Rows(Guid assignmentId) => (await Admin.GetAsync<PagedResultDto<SettleAssignmentStaffDto>>(
            "/api/app/settle-assignment-staff?SelectTypes=" + Uri.EscapeDataString($$"""{"AssignmentId":"{{assignmentId}}"}"""))).Items.Count;

        (await Admin.DeleteAsync($"{Api}/{keep.Id}/del-subordinates")).EnsureSuccessStatusCode();
        (await Admin.DeleteAsync($"{Api}/{drop.Id}/del-subordinates?flagDelSelf=true")).EnsureSuccessStatusCode();
        Assert.Equal((0, 0), (await Rows(keep.Id), await Rows(drop.Id)));
        Assert.Equal([keep.Id], await IdsAsync(Admin, Select(project.Id)));

        await Admin.BookAsync(keep, staff, 2026, 2, 1);
        await app.SqlAsync("""UPDATE "SettleProjects" SET "FlagSettlement" = true WHERE "Id" = @p0""", project.Id);
        (await Admin.DeleteAsync($"{Api}/{keep.Id}/del-subordinates?flagDelSelf=true")).EnsureSuccessStatusCode();
        // Once the project is settled, del-subordinates reports success but the booked row
        // remains.
        Assert.Equal(1, await Rows(keep.Id));
    }

    [Fact]
    public async Task Refresh_stores_heads_days_and_amount_per_title_level()
    {
        // Prices are 2000 for the professor category and 100 for the rest. The amount below is
        // divided by 10000.
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("R"), NameShort = "Before", PriceProfessorSum = 2000, PriceOtherSum = 100 });
        var assignment = await Admin.AssignmentAsync(project.Id);
        var professor = await Admin.StaffAsync("Prof", "教高");
        await Admin.BookAsync(assignment, professor, 2026, 7, 0b0011);
        // The two masks overlap: 0b0011 | 0b0110 = 0b0111. That is three days, not four, so days
        // count the union of one person's bookings.
        await Admin.BookAsync(assignment, professor, 2026, 7, 0b0110);
        var any = await Admin.StaffAsync("Any", null);
        await Admin.BookAsync(assignment, any, 2026, 7, 0b1);
        // A staff member created without a title counts toward the Other figures. Its row is still
        // counted after its record is deleted.
        Assert.True(await Admin.DeleteAsync<bool>("/api/app/settle-staff/list", new[] { any }));
        await app.SqlAsync("""UPDATE "SettleProjects" SET "NameShort" = 'After' WHERE "Id" = @p0""", project.Id);

        var reader = await app.OrganizationUserAsync(Unique("."), "ProjectManagement.SettleAssignment");
        // Without the Update grant refresh is forbidden. Outside the cascade it returns null and
        // stores nothing, so ProfessorSumDay stays 0.
        Assert.Equal(HttpStatusCode.Forbidden, (await reader.PostAsync($"{Api}/{assignment.Id}/refresh", null)).StatusCode);
        var outsider = await app.OrganizationUserAsync(Unique("."), "ProjectManagement.SettleAssignment", "ProjectManagement.SettleAssignment.Update");
        Assert.Null(await outsider.PostAsync<SettleAssignmentDto>($"{Api}/{assignment.Id}/refresh"));
        Assert.Equal(0, (await Admin.GetAsync<SettleAssignmentDto>($"{Api}/{assignment.Id}")).ProfessorSumDay);

        var dto = await Admin.PostAsync<SettleAssignmentDto>($"{Api}/{assignment.Id}/refresh");
        // One professor with 3 days, one other with 1 day, and the short name re-read from the
        // project now reads "After".
        Assert.Equal((1, 3, 1, 1, "After"), (dto.ProfessorSum, dto.ProfessorSumDay, dto.OtherSum, dto.OtherSumDay, dto.ProjectNameShort));
        // (2000 × 3 + 100 × 1) / 10000 = 6100 / 10000 = 0.61.
        Assert.Equal((2000m * 3 + 100m) / 10000, dto.SettlementAmoun);
        Assert.Equal(3, (await Admin.GetAsync<SettleAssignmentDto>($"{Api}/{assignment.Id}")).ProfessorSumDay);

        // Zeroing the stored days shows that refresh-by-project-id recomputes and stores them
        // again.
        await app.SqlAsync("""UPDATE "SettleAssignments" SET "ProfessorSumDay" = 0 WHERE "Id" = @p0""", assignment.Id);
        Assert.True(await Admin.PostAsync<bool>($"{Api}/{project.Id}/refresh-by-project-id"));
        Assert.Equal(3, (await Admin.GetAsync<SettleAssignmentDto>($"{Api}/{assignment.Id}")).ProfessorSumDay);

        var withoutProject = await Admin.PostAsync<SettleAssignmentDto>(Api, new CreateUpdateSettleAssignmentDto { Number = Unique("N"), Name = "Without project" });
        await Admin.BookAsync(withoutProject, professor, 2026, 8, 0b101);
        dto = await Admin.PostAsync<SettleAssignmentDto>($"{Api}/{withoutProject.Id}/refresh");
        // With no project there are no prices or short name, so 0b101 still gives 2 days but the
        // amount is 0 and the name is null.
        Assert.Equal((1, 2, (string)null, 0m), (dto.ProfessorSum, dto.ProfessorSumDay, dto.ProjectNameShort, dto.SettlementAmoun));
        Assert.True(await Admin.PostAsync<bool>($"{Api}/refresh-all"));
    }

    [Fact]
    public async Task PostList_inserts_and_PutList_updates_by_id_or_number_within_the_cascade()
    {
        var project = await ProjectAsync();
        var number = Unique("PL");
        var posted = await Admin.PostAsync<PagedResultDto<SettleAssignmentDto>>($"{Api}/list",
            new[] { new CreateUpdateSettleAssignmentDto { ProjectId = project.Id, Number = number, Name = "Old", CascadeId = ".put." } });
        var change = posted.Items.Single();
        var settled = await ProjectAsync(settled: true);
        var plain = await ProjectAsync(cascadeId: ".post-list.");
        // The settled project's item is dropped. Only the plain project's assignment is inserted,
        // taking its cascade and short name.
        posted = await Admin.PostAsync<PagedResultDto<SettleAssignmentDto>>($"{Api}/list",
            new[] { new CreateUpdateSettleAssignmentDto { ProjectId = settled.Id, Number = Unique("PL") }, new CreateUpdateSettleAssignmentDto { ProjectId = plain.Id, Number = Unique("PL") } });
        Assert.Equal([(plain.Id, ".post-list.", plain.NameShort)], posted.Items.Select(x => (x.ProjectId.Value, x.CascadeId, x.ProjectNameShort)));
        var id = change.Id;
        change.Name = "ByNumber";
        // An empty id together with FlagGuid=false makes the update find the assignment by Number,
        // and Props limits the change to Name.
        change.Id = Guid.Empty;

        var byNumber = await Admin.PutAsync<PagedResultDto<SettleAssignmentDto>>($"{Api}/list",
            new SettleAssignmentAppService.PutListDto { Dtos = [change], Props = ["Name"], FlagGuid = false });
        Assert.Equal("ByNumber", byNumber.Items.Single().Name);

        change.Id = id;
        change.Name = "Whole";
        var outsider = await app.OrganizationUserAsync(Unique("."), "ProjectManagement.SettleAssignment", "ProjectManagement.SettleAssignment.Update");
        // The outsider's update returns an empty page. The admin's update, sent without Props,
        // applies the whole dto.
        Assert.Empty((await outsider.PutAsync<PagedResultDto<SettleAssignmentDto>>($"{Api}/list", new SettleAssignmentAppService.PutListDto { Dtos = [change] })).Items);
        var whole = await Admin.PutAsync<PagedResultDto<SettleAssignmentDto>>($"{Api}/list", new SettleAssignmentAppService.PutListDto { Dtos = [change] });
        Assert.Equal("Whole", whole.Items.Single().Name);
    }
}
