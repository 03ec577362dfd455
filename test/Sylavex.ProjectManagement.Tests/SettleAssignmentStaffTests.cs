/*
 * Integration tests that drive the settle-assignment-staff HTTP API through the shared fixture's
 * admin client and through organization users limited to a cascade. Each test builds its own
 * project, assignment and staff, then books month rows whose last number becomes the row's
 * LogAssignment, a day bitmask. The tests then check three things: cascade scoping, refusals once
 * a project is settled, and masks combined across projects. Settling is done straight in SQL
 * rather than through the API. Rows are read back through RowsAsync with a JSON SelectTypes
 * filter.
 */
using Sylavex.ProjectManagement.SettleAssignments.Dtos;
using Sylavex.ProjectManagement.SettleAssignmentStaffs;
using Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Sylavex.ProjectManagement.SettleStaffs.Dtos;
using Volo.Abp.Application.Dtos;
using Xunit;
using static Sylavex.ProjectManagement.Tests.TestData;

namespace Sylavex.ProjectManagement.Tests;

/// <summary>
/// Classes in one xUnit collection do not run in parallel, so tests that share the fixture's
/// database and clients do not interleave.
/// </summary>
[Collection("app")]
public class SettleAssignmentStaffTests(AppFixture app)
{
    private const string Api = "/api/app/settle-assignment-staff";
    /// <summary>
    /// Outsiders get the read, update and delete grants, so when they receive an empty result it
    /// comes from cascade scoping and not from a missing permission.
    /// </summary>
    private static readonly string[] Permissions =
        ["ProjectManagement.SettleAssignmentStaff", "ProjectManagement.SettleAssignmentStaff.Update", "ProjectManagement.SettleAssignmentStaff.Delete"];
    private HttpClient Admin => app.Admin;

    /// <summary>
    /// Each call creates a fresh project carrying the given cascade, build company and
    /// approval/finish dates, then one assignment on it. The returned assignment's ProjectId leads
    /// back to that project.
    /// </summary>
    private async Task<SettleAssignmentDto> AssignmentAsync(string cascadeId = null, Guid? buildCompanyId = null, DateTime? approval = null, DateTime? finish = null)
    {
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto
        {
            Number = Unique("AS"), NameShort = Unique("Short"), CascadeId = cascadeId, BuildCompanyId = buildCompanyId, DateApproval = approval, DateFinish = finish,
        });
        return await Admin.AssignmentAsync(project.Id, Unique("N"));
    }

    /// <summary>
    /// Sets the flag directly in the table, bypassing the API. projectId.Value throws if the id is
    /// null, so callers must pass an assignment that has a project.
    /// </summary>
    private Task SettleAsync(Guid? projectId) => app.SqlAsync("""UPDATE "SettleProjects" SET "FlagSettlement" = true WHERE "Id" = @p0""", projectId.Value);

    private Task<SettleAssignmentStaffDto> RowAsync(Guid id) => Admin.GetAsync<SettleAssignmentStaffDto>($"{Api}/{id}");

    /// <summary>
    /// MaxResultCount=1000 brings every match back in one page. selectTypes is JSON, so it is
    /// escaped before going into the query string, and query is appended after it. Passing a client
    /// runs the same lookup under that user's cascade.
    /// </summary>
    private async Task<SettleAssignmentStaffDto[]> RowsAsync(string selectTypes, string query = "", HttpClient client = null) =>
        (await (client ?? Admin).GetAsync<PagedResultDto<SettleAssignmentStaffDto>>(
            $"{Api}?MaxResultCount=1000&SelectTypes={Uri.EscapeDataString(selectTypes)}&{query}")).Items.ToArray();

    /// <summary>
    /// With $$ raw interpolation, single braces stay literal JSON and {{ }} inserts the id, giving
    /// {"AssignmentId":"&lt;id&gt;"}.
    /// </summary>
    private static string Of(SettleAssignmentDto assignment) => $$"""{"AssignmentId":"{{assignment.Id}}"}""";

    [Fact]
    public async Task Create_takes_the_project_cascade_id_and_makes_nothing_on_a_settled_project()
    {
        // The project is created with cascade ".row.", which its assignment and rows should
        // inherit.
        var assignment = await AssignmentAsync(".row.");
        var staff = await Admin.StaffAsync("Row");
        // A row booked without its own cascade takes the project's ".row.", while a row booked
        // with ".given." keeps that value.
        Assert.Equal(".row.", (await Admin.BookAsync(assignment, staff, 2026, 1, 1)).CascadeId);
        Assert.Equal(".given.", (await Admin.BookAsync(assignment, staff, 2026, 2, 1, ".given.")).CascadeId);

        await SettleAsync(assignment.ProjectId);
        // Once the project is settled, create answers with an empty or null body and stores
        // nothing, so the assignment still has only the two earlier rows.
        Assert.Null(await Admin.BookAsync(assignment, staff, 2026, 3, 1));
        Assert.Equal(2, (await RowsAsync(Of(assignment))).Length);
    }

    [Fact]
    public async Task Get_update_and_delete_do_nothing_outside_the_cascade_or_on_a_settled_project()
    {
        var assignment = await AssignmentAsync(".scoped.");
        var row = await Admin.BookAsync(assignment, await Admin.StaffAsync("Scoped"), 2026, 1, 1);
        // The input repeats the row's keys with LogAssignment 3, so any update that does apply is
        // visible as 3.
        var input = new CreateUpdateSettleAssignmentStaffDto { ProjectId = row.ProjectId, AssignmentId = row.AssignmentId, StaffId = row.StaffId, Year = 2026, Month = 1, LogAssignment = 3, CascadeId = ".scoped." };
        // A unique cascade puts this user outside ".scoped." while holding every permission.
        var outsider = await app.OrganizationUserAsync(Unique("."), Permissions);

        // Outside the cascade, get and update both come back null instead of failing.
        Assert.Null(await outsider.GetAsync<SettleAssignmentStaffDto>($"{Api}/{row.Id}"));
        Assert.Null(await outsider.PutAsync<SettleAssignmentStaffDto>($"{Api}/{row.Id}", input));
        (await outsider.DeleteAsync($"{Api}/{row.Id}")).EnsureSuccessStatusCode();
        // The outsider's delete reported success, yet the admin can still update the row, so that
        // delete removed nothing.
        Assert.Equal(3, (await Admin.PutAsync<SettleAssignmentStaffDto>($"{Api}/{row.Id}", input)).LogAssignment);

        await SettleAsync(assignment.ProjectId);
        input.LogAssignment = 7;
        // After settling, an update to 7 returns null. The delete that follows reports success,
        // but the row still reads 3, so neither change took effect.
        Assert.Null(await Admin.PutAsync<SettleAssignmentStaffDto>($"{Api}/{row.Id}", input));
        (await Admin.DeleteAsync($"{Api}/{row.Id}")).EnsureSuccessStatusCode();
        Assert.Equal(3, (await RowAsync(row.Id)).LogAssignment);
    }

    [Fact]
    public async Task List_filters_by_cascade_text_project_and_assignment_and_orders_by_staff_descending()
    {
        // A unique cascade lets the scoped user below see only the rows created in this test.
        var cascade = Unique(".");
        var assignment = await AssignmentAsync(cascade);
        var second = await Admin.AssignmentAsync(assignment.ProjectId.Value, "Second");
        var name = Unique("Listed");
        // Three staff members share one name. Two rows go on the first assignment and one goes on
        // a second assignment of the same project under cascade ".other.".
        var rows = new[]
        {
            await Admin.BookAsync(assignment, await Admin.StaffAsync(name), 2026, 1, 1),
            await Admin.BookAsync(assignment, await Admin.StaffAsync(name), 2026, 1, 1),
            await Admin.BookAsync(second, await Admin.StaffAsync(name), 2026, 1, 1, ".other."),
        };
        // The expected order compares staff ids as strings, descending, which is the order the
        // list endpoints are checked against.
        var byStaffDescending = rows.OrderByDescending(x => x.StaffId.ToString()).Select(x => x.Id).ToArray();

        Assert.Equal(byStaffDescending, (await RowsAsync("", $"Filter={name}")).Select(x => x.Id));
        // Filtering by ProjectId returns all three rows because both assignments belong to the
        // project, while filtering by AssignmentId returns only the first two.
        Assert.Equal(3, (await RowsAsync($$"""{"ProjectId":"{{assignment.ProjectId}}"}""")).Length);
        Assert.Equal(2, (await RowsAsync(Of(assignment))).Length);
        // The cascade-limited user sees two of the three name matches, because the third row was
        // booked under ".other.".
        Assert.Equal(2, (await RowsAsync("", $"Filter={name}", await app.OrganizationUserAsync(cascade, Permissions))).Length);
        foreach (var route in new[] { "select-list", "table-list" })
        {
            var page = await Admin.GetAsync<PagedResultDto<SettleAssignmentStaffTableDto>>($"{Api}/{route}?Filter={name}&MaxResultCount=1");
            // With MaxResultCount=1, TotalCount still counts all three matches while the single
            // item is the first in staff-descending order, with StaffName filled in.
            Assert.Equal((3, byStaffDescending[0], name), (page.TotalCount, page.Items.Single().Id, page.Items.Single().StaffName));
        }
    }

    [Fact]
    public async Task Batch_updates_keep_away_from_settled_projects_and_from_outside_the_cascade()
    {
        var cascade = Unique(".");
        var open = await AssignmentAsync(cascade);
        var closed = await AssignmentAsync();
        var staff = await Admin.StaffAsync("Batch");
        var row = await Admin.BookAsync(open, staff, 2026, 1, 1);
        var closedRow = await Admin.BookAsync(closed, staff, 2026, 1, 1);
        await SettleAsync(closed.ProjectId);
        // The same Duty change goes onto both local copies. closedRow belongs to a project that
        // has just been settled.
        row.Duty = closedRow.Duty = "Lead";

        // With the settled row first, the whole batch answers null.
        Assert.Null(await Admin.PutAsync<object>($"{Api}/list", new SettleAssignmentStaffAppService.PutListDto { Dtos = [closedRow, row], Props = ["Duty"] }));
        var outsider = await app.OrganizationUserAsync(Unique("."), Permissions);
        // An outsider's batch is answered with an empty page rather than an error.
        Assert.Empty((await outsider.PutAsync<PagedResultDto<SettleAssignmentStaffDto>>($"{Api}/list", new SettleAssignmentStaffAppService.PutListDto { Dtos = [row] })).Items);
        // The same two rows in the opposite order yield only the open row. The outcome therefore
        // depends on which row comes first, and the settled row is still left out.
        var put = await Admin.PutAsync<PagedResultDto<SettleAssignmentStaffDto>>($"{Api}/list", new SettleAssignmentStaffAppService.PutListDto { Dtos = [row, closedRow], Props = ["Duty"] });
        Assert.Equal([row.Id], put.Items.Select(x => x.Id));

        row.Duty = closedRow.Duty = "Ranged";
        // The range route, called without Props, likewise returns only the open row.
        var ranged = await Admin.PutAsync<PagedResultDto<SettleAssignmentStaffDto>>($"{Api}/range", new SettleAssignmentStaffAppService.PutListDto { Dtos = [row, closedRow] });
        Assert.Equal([row.Id], ranged.Items.Select(x => x.Id));
        var second = await Admin.BookAsync(open, staff, 2026, 2, 1);
        // Pointing the open row at the settled project tests whether a row can be moved into it.
        row.ProjectId = closed.ProjectId;
        var moved = await Admin.PutAsync<PagedResultDto<SettleAssignmentStaffDto>>($"{Api}/range", new SettleAssignmentStaffAppService.PutListDto { Dtos = [second, row], Props = ["ProjectId"] });
        Assert.Equal([second.Id], moved.Items.Select(x => x.Id));
        // The move was refused, but the earlier range update still stands: the row keeps Duty
        // "Ranged" and its original project.
        Assert.Equal(("Ranged", open.ProjectId), ((await RowAsync(row.Id)).Duty, (await RowAsync(row.Id)).ProjectId));
    }

    [Fact]
    public async Task Batch_deletes_refuse_settled_projects_and_DelNoWorkStaff_drops_rows_without_days()
    {
        var open = await AssignmentAsync();
        var closed = await AssignmentAsync();
        var staff = await Admin.StaffAsync("Deleted");
        var row = await Admin.BookAsync(open, staff, 2026, 1, 1);
        var closedRow = await Admin.BookAsync(closed, staff, 2026, 1, 1);
        await SettleAsync(closed.ProjectId);

        // A batch that contains a row of a settled project returns false. Deleting the open row
        // alone then returns true and leaves its assignment empty.
        Assert.False(await Admin.DeleteAsync<bool>($"{Api}/list", new[] { row, closedRow }));
        Assert.True(await Admin.DeleteAsync<bool>($"{Api}/list", new[] { row }));
        Assert.Empty(await RowsAsync(Of(open)));

        await Admin.BookAsync(open, staff, 2026, 1, 1);
        // Month 2 is booked with LogAssignment 0, a row with no days, which is what
        // del-no-work-staff removes.
        await Admin.BookAsync(open, staff, 2026, 2, 0);
        // Called with a project id, the route drops the zero-day row and keeps the month 1 row
        // whose mask is 1.
        Assert.True(await Admin.DeleteAsync<bool>($"{Api}/{open.ProjectId}/del-no-work-staff"));
        Assert.Equal([1], (await RowsAsync(Of(open))).Select(x => x.LogAssignment));
        await Admin.BookAsync(open, staff, 2026, 3, 0);
        // With flagProject=false the id is read as an assignment id. A second call finds no
        // zero-day row left and returns false.
        Assert.True(await Admin.DeleteAsync<bool>($"{Api}/{open.Id}/del-no-work-staff?flagProject=false"));
        Assert.False(await Admin.DeleteAsync<bool>($"{Api}/{open.Id}/del-no-work-staff?flagProject=false"));
        Assert.True(await Admin.DeleteAsync<bool>($"{Api}/list-by-assignment-id?AssignmentId={open.Id}"));
        Assert.Empty(await RowsAsync(Of(open)));
        // Unlike del-no-work-staff, deleting by assignment returns true even when there is nothing
        // left to delete.
        Assert.True(await Admin.DeleteAsync<bool>($"{Api}/list-by-assignment-id?AssignmentId={open.Id}"));
    }

    [Fact]
    public async Task Rows_without_staff_id_get_the_id_of_the_staff_of_their_name()
    {
        var staff = await Admin.StaffAsync(Unique("NoId"));
        var assignment = await AssignmentAsync();
        // Rows posted with only a StaffName and no StaffId. One name matches a staff record and
        // the other matches none.
        var row = await Admin.PostAsync<SettleAssignmentStaffDto>(Api, new CreateUpdateSettleAssignmentStaffDto { ProjectId = assignment.ProjectId, StaffName = staff.Name, Year = 2026, Month = 1 });
        var nobody = Unique("Nobody");
        var unknown = await Admin.PostAsync<SettleAssignmentStaffDto>(Api, new CreateUpdateSettleAssignmentStaffDto { ProjectId = assignment.ProjectId, StaffName = nobody, Year = 2026, Month = 1 });

        // Both names are reported as lacking an id. Afterwards the matching row carries that staff
        // member's id, and the unknown name stays null.
        var names = await Admin.GetAsync<List<string>>($"{Api}/staff-no-id");
        Assert.Contains(staff.Name, names);
        Assert.Contains(nobody, names);
        Assert.Equal(staff.Id, (await RowAsync(row.Id)).StaffId);
        Assert.Null((await RowAsync(unknown.Id)).StaffId);
    }

    [Fact]
    public async Task Work_elsewhere_is_the_or_of_the_masks_on_other_projects()
    {
        // The approval and finish dates bound the project's period, from 10 February to 1 April
        // 2026, which the period query uses when no dates are given.
        var here = await AssignmentAsync(approval: new DateTime(2026, 2, 10), finish: new DateTime(2026, 4, 1));
        var there = await AssignmentAsync();
        var staff = await Admin.StaffAsync("Busy");
        // The staff member is registered as project staff of the project in question, which is
        // what the per-project queries iterate over.
        await Admin.PostAsync<object>("/api/app/settle-project/project-staff-list", new[] { new ProjectStaffDto { ProjectId = here.ProjectId.Value, StaffId = staff.Id } });
        // Month 3 is booked here as 0b1000 and elsewhere as 0b0011 and 0b0110 on two assignments
        // of another project. Month 5 is booked elsewhere as 0b1.
        await Admin.BookAsync(here, staff, 2026, 3, 0b1000);
        await Admin.BookAsync(there, staff, 2026, 3, 0b0011);
        await Admin.BookAsync(await Admin.AssignmentAsync(there.ProjectId.Value), staff, 2026, 3, 0b0110);
        await Admin.BookAsync(there, staff, 2026, 5, 0b1);
        var project = here.ProjectId;

        // Work elsewhere for month 3 is 0b0011 | 0b0110 = 0b0111. The 0b1000 booked on this
        // project is left out.
        Assert.Equal(0b0111, await Admin.GetAsync<int>($"{Api}/staff-work?staffId={staff.Id}&projectId={project}&year=2026&month=3"));
        var month = (await Admin.GetAsync<List<SettleAssignmentStaffDto>>($"{Api}/other-log-work-by-project?projectId={project}&year=2026&month=3")).Single();
        Assert.Equal((staff.Id, "Busy", 0b0111), (month.StaffId, month.StaffName, month.LogAssignment));

        var period = await Admin.GetAsync<List<SettleAssignmentStaffDto>>($"{Api}/other-period-log-work-by-project?projectId={project}");
        // Without dates only month 3 falls inside the project period, and without
        // flagContainProject=false this project's own 0b1000 is also ORed in: 0b0111 | 0b1000 =
        // 0b1111.
        Assert.Equal([(3, 0b1111)], period.Select(x => (x.Month, x.LogAssignment)));
        period = await Admin.GetAsync<List<SettleAssignmentStaffDto>>($"{Api}/other-period-log-work-by-project?projectId={project}&startDate=2026-01-01&endDate=2026-12-31&flagContainProject=false");
        // With explicit dates for 2026 and own bookings excluded, month 3 gives 0b0111 and month 5
        // gives 0b1.
        Assert.Equal([(3, 0b0111), (5, 0b1)], period.OrderBy(x => x.Month).Select(x => (x.Month, x.LogAssignment)));

        var gone = await Admin.StaffAsync("Gone");
        await Admin.PostAsync<object>("/api/app/settle-project/project-staff-list", new[] { new ProjectStaffDto { ProjectId = project.Value, StaffId = gone.Id } });
        await Admin.BookAsync(here, gone, 2026, 3, 1);
        // The staff record is deleted after booking, but the row that holds its id remains.
        Assert.True(await Admin.DeleteAsync<bool>("/api/app/settle-staff/list", new[] { gone }));
        period = await Admin.GetAsync<List<SettleAssignmentStaffDto>>($"{Api}/other-period-log-work-by-project?projectId={project}");
        // Only the deleted member is reported now. It has a null StaffName because its record is
        // gone, while the id and mask 1 still come from the row.
        Assert.Equal([(gone.Id, null, 1)], period.Select(x => (x.StaffId.Value, x.StaffName, x.LogAssignment)));
    }

    [Fact]
    public async Task Conflicts_are_the_days_of_a_row_also_booked_elsewhere()
    {
        var here = await AssignmentAsync();
        var there = await AssignmentAsync();
        var busy = await Admin.StaffAsync("Busy");
        var free = await Admin.StaffAsync("Free");
        // On this project "Busy" has 0b0110 and elsewhere 0b0011 in the same month. "Free" has its
        // other booking in a different month.
        await Admin.BookAsync(here, busy, 2026, 4, 0b0110);
        await Admin.BookAsync(here, free, 2026, 4, 0b0001);
        await Admin.BookAsync(there, busy, 2026, 4, 0b0011);
        await Admin.BookAsync(there, free, 2026, 5, 0b0001);

        var conflicts = await Admin.GetAsync<List<SettleAssignmentStaffDto>>($"{Api}/conflict-log-work-by-project?projectId={here.ProjectId}&assignmentId={here.Id}");
        // The conflict is the AND of the masks, 0b0110 & 0b0011 = 0b0010, returned in
        // LogStaffMonth. "Free" shares no month, so it is not listed.
        Assert.Equal([(busy.Id, 0b0010)], conflicts.Select(x => (x.StaffId, x.LogStaffMonth)));
    }

    [Fact]
    public async Task A_staff_log_for_a_year_or_a_month_carries_the_assignment()
    {
        var assignment = await AssignmentAsync();
        var staff = await Admin.StaffAsync("Logged");
        await Admin.BookAsync(assignment, staff, 2026, 1, 1);
        await Admin.BookAsync(assignment, staff, 2026, 2, 3);
        // The 2025 row is on another year, so no 2026 query should return it.
        await Admin.BookAsync(assignment, staff, 2025, 2, 7);

        foreach (var route in new[] { "staff-log-work", "by-staff-id" })
        {
            // With flagMonth=false the month is ignored and every 2026 row comes back: months 1
            // and 2.
            var year = await Admin.GetAsync<List<SettleAssignmentStaffDto>>($"{Api}/{route}?staffId={staff.Id}&year=2026&month=2&flagMonth=false");
            Assert.Equal([1, 2], year.Select(x => x.Month).Order());
            var month = (await Admin.GetAsync<List<SettleAssignmentStaffDto>>($"{Api}/{route}?staffId={staff.Id}&year=2026&month=2&flagMonth=true")).Single();
            // With flagMonth=true only the month 2 row comes back, carrying its mask 3 plus the
            // assignment's name and number and the project's short name. Both routes are held to
            // the same results.
            Assert.Equal((3, assignment.Name, assignment.Number, assignment.ProjectNameShort), (month.LogAssignment, month.AssignmentName, month.AssignmentNumber, month.ProjectNameShort));
        }
    }

    [Fact]
    public async Task StaffReplace_hands_the_rows_of_a_staff_member_to_another_within_the_months_given()
    {
        var assignment = await AssignmentAsync();
        var from = await Admin.StaffAsync("From");
        var to = await Admin.StaffAsync("To");
        var months = new[] { 1, 3, 5 };
        foreach (var month in months) await Admin.BookAsync(assignment, from, 2026, month, 1);
        async Task<string[]> Names() => (await RowsAsync(Of(assignment))).OrderBy(x => x.Month).Select(x => x.StaffName).ToArray();

        var query = $"replaceId={from.Id}&staffId={to.Id}&assignmentId={assignment.Id}";
        // Only month 3 lies between 15 February and 15 April, so only that row changes hands.
        // Months 1 and 5 keep "From".
        Assert.True(await Admin.PutAsync<bool>($"{Api}/staff-replace?{query}&stateDate=2026-02-15&endDate=2026-04-15"));
        Assert.Equal(["From", "To", "From"], await Names());
        // Without dates every row of the assignment is handed over.
        Assert.True(await Admin.PutAsync<bool>($"{Api}/staff-replace?{query}"));
        Assert.Equal(["To", "To", "To"], await Names());
        // An unknown target staff id makes the call return false.
        Assert.False(await Admin.PutAsync<bool>($"{Api}/staff-replace?replaceId={to.Id}&staffId={Guid.NewGuid()}&assignmentId={assignment.Id}"));
    }

    [Fact]
    public async Task Rows_of_one_staff_member_and_month_are_merged_into_the_first()
    {
        var assignment = await AssignmentAsync();
        var staff = await Admin.StaffAsync("Merged");
        await Admin.BookAsync(assignment, staff, 2026, 6, 0b001);
        await Admin.BookAsync(assignment, staff, 2026, 6, 0b100);
        await Admin.BookAsync(assignment, staff, 2026, 7, 0b010);

        Assert.True(await Admin.PutAsync<bool>($"{Api}/merge-assignment-staff?assignmentId={assignment.Id}"));
        // The two month 6 rows become one row with 0b001 | 0b100 = 0b101. Month 7 has a single row
        // and is left as it is.
        Assert.Equal([(6, 0b101), (7, 0b010)], (await RowsAsync(Of(assignment))).OrderBy(x => x.Month).Select(x => (x.Month, x.LogAssignment)));
    }

    [Fact]
    public async Task Rows_are_generated_for_each_month_of_the_mask()
    {
        var assignment = await AssignmentAsync();
        var staff = await Admin.StaffAsync("Generated");
        foreach (var (route, year) in new[] { ("gen-wrok-staff", 2025), ("staff-data", 2026) })
        {
            // logMonth 0b101 | 1 << 12 sets bits 0, 2 and 12. Bits 0 and 2 give months 1 and 3.
            // Bit 12 yields no row, since there are only twelve months.
            var rows = await Admin.PostAsync<List<SettleAssignmentStaffTableDto>>($"{Api}/{route}?assignmentId={assignment.Id}&staffId={staff.Id}&year={year}&logMonth={0b101 | 1 << 12}");
            Assert.Equal([(1, "Generated"), (3, "Generated")], rows.Select(x => (x.Month, x.StaffName)));
        }
        // For an unknown assignment the route answers null.
        Assert.Null(await Admin.PostAsync<object>($"{Api}/staff-data?assignmentId={Guid.NewGuid()}&staffId={staff.Id}&year=2026&logMonth=1"));
        // Each route created two rows in its own year, 2025 and 2026, so four rows exist.
        Assert.Equal(4, (await RowsAsync(Of(assignment))).Length);
    }

    [Fact]
    public async Task Import_finds_staff_by_id_or_by_name_in_the_build_company_and_skips_stored_rows()
    {
        var company = Guid.NewGuid();
        var assignment = await AssignmentAsync(".import.", company);
        var byId = await Admin.StaffAsync(Unique("ById"));
        // Only this staff member belongs to the project's build company. "Elsewhere" has the same
        // kind of name but sits outside that company.
        var byName = await Admin.StaffAsync(Unique("ByName"), companyId: company);
        var elsewhere = await Admin.StaffAsync(Unique("Elsewhere"));
        CreateUpdateSettleAssignmentStaffDto Row(Guid? staffId, string name, int month) =>
            new() { ProjectId = assignment.ProjectId, AssignmentId = assignment.Id, StaffId = staffId, StaffName = name, Year = 2026, Month = month, LogAssignment = 1 };

        // Of the four rows, the known id is matched by id, and the name inside the build company
        // is matched by name. The name outside the company and the random id are both dropped.
        var imported = await Admin.PostAsync<PagedResultDto<SettleAssignmentStaffDto>>($"{Api}/list", new[]
        {
            Row(byId.Id, null, 1), Row(null, byName.Name, 1), Row(null, elsewhere.Name, 1), Row(Guid.NewGuid(), "Unknown", 1),
        });
        // Imported rows get the staff name and the project's ".import." cascade even though the
        // input gave neither.
        Assert.Equal([(byId.Id, byId.Name, ".import."), (byName.Id, byName.Name, ".import.")], imported.Items.Select(x => (x.StaffId.Value, x.StaffName, x.CascadeId)));
        // The month 1 row for this staff member is already stored, so it is skipped and only month
        // 2 is inserted.
        Assert.Equal([2], (await Admin.PostAsync<PagedResultDto<SettleAssignmentStaffDto>>($"{Api}/list", new[] { Row(byId.Id, null, 1), Row(byId.Id, null, 2) })).Items.Select(x => x.Month));

        await SettleAsync(assignment.ProjectId);
        // After settling, the import answers null.
        Assert.Null(await Admin.PostAsync<object>($"{Api}/list", new[] { Row(byId.Id, null, 3) }));
    }
}
