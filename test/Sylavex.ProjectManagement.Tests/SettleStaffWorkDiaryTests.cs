/*
 * Integration tests drive the staff work diary HTTP API through the shared fixture's admin client.
 * The admin creates staff, assignments and bookings, calls a diary route, then reads rows back,
 * mostly through DiariesAsync. Access is tested with organization users, each made for one cascade
 * id and given the three diary permissions, so a request can be compared inside and outside a
 * diary's cascade. A diary is a row per staff member and year, holding each month's days as a bit
 * mask (LogMarch, LogMay) next to a day count per month. Several tests start from BookedAsync and
 * check how the compute, save and rebuild routes turn its bookings into those masks and counts.
 */
using Sylavex.ProjectManagement.SettleAssignments.Dtos;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Sylavex.ProjectManagement.SettleStaffs.Dtos;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos;
using Volo.Abp.Application.Dtos;
using Xunit;
using static Sylavex.ProjectManagement.Tests.TestData;

namespace Sylavex.ProjectManagement.Tests;

/// <summary>
/// xUnit hands every class in the "app" collection the same AppFixture and runs them one after
/// another, so rows from other tests stay visible. Tests therefore make names and cascade ids
/// through Unique and match rows by Id rather than by count.
/// </summary>
[Collection("app")]
public class SettleStaffWorkDiaryTests(AppFixture app)
{
    private const string Api = "/api/app/settle-staff-work-diary";
    /// <summary>
    /// Every organization user made here gets the base diary permission plus Update and Delete, so
    /// any refusal seen in these tests comes from the cascade and not from a missing permission.
    /// </summary>
    private static readonly string[] Permissions =
        ["ProjectManagement.SettleStaffWorkDiary", "ProjectManagement.SettleStaffWorkDiary.Update", "ProjectManagement.SettleStaffWorkDiary.Delete"];
    private HttpClient Admin => app.Admin;

    /// <summary>
    /// WorkMarchSum is set to 1 for any nonzero mask, not to its bit count; this only agrees with
    /// the mask because callers pass single-bit masks such as 0b1000. Leaving cascadeId null lets
    /// the server fill it in, as the first test checks.
    /// </summary>
    private Task<SettleStaffWorkDiaryDto> DiaryAsync(SettleStaffDto staff, int year = 2026, string cascadeId = null, int logMarch = 0) =>
        Admin.PostAsync<SettleStaffWorkDiaryDto>(Api, new CreateUpdateSettleStaffWorkDiaryDto
        {
            StaffId = staff.Id, StaffName = staff.Name, Year = year, CascadeId = cascadeId, LogMarch = logMarch, WorkMarchSum = logMarch == 0 ? 0 : 1,
        });

    /// <summary>The stored diaries of a staff member, by year.</summary>
    private async Task<SettleStaffWorkDiaryDto[]> DiariesAsync(SettleStaffDto staff, HttpClient client = null) =>
        (await (client ?? Admin).GetAsync<PagedResultDto<SettleStaffWorkDiaryDto>>($"{Api}/work-diaries?Filter={staff.Id}&MaxResultCount=1000"))
        .Items.OrderBy(x => x.Year).ToArray();

    [Fact]
    public async Task Create_takes_the_cascade_id_of_the_staff_and_outside_the_cascade_nothing_is_seen_or_changed()
    {
        var staff = await Admin.PostAsync<SettleStaffDto>("/api/app/settle-staff", new CreateUpdateSettleStaffDto { Name = "Diarist", CascadeId = ".diary." });
        // No cascade id is posted here, so ".diary." can only come from the staff member.
        var diary = await DiaryAsync(staff);
        Assert.Equal(".diary.", diary.CascadeId);

        // The outsider holds all three permissions but a fresh cascade of its own.
        var outsider = await app.OrganizationUserAsync(Unique("."), Permissions);
        var input = new CreateUpdateSettleStaffWorkDiaryDto { StaffId = staff.Id, Year = 2027, CascadeId = ".diary." };
        // Outside the cascade, a get and an update both come back empty instead of failing, and a
        // delete reports success yet removes nothing, as the admin read after it shows.
        Assert.Null(await outsider.GetAsync<SettleStaffWorkDiaryDto>($"{Api}/{diary.Id}"));
        Assert.Null(await outsider.PutAsync<SettleStaffWorkDiaryDto>($"{Api}/{diary.Id}", input));
        (await outsider.DeleteAsync($"{Api}/{diary.Id}")).EnsureSuccessStatusCode();
        Assert.Equal(2026, (await Admin.GetAsync<SettleStaffWorkDiaryDto>($"{Api}/{diary.Id}")).Year);

        var member = await app.OrganizationUserAsync(".diary.", Permissions);
        // A member of ".diary." sends the same input to the same row and succeeds, then deletes
        // the row for real.
        Assert.Equal(2027, (await member.PutAsync<SettleStaffWorkDiaryDto>($"{Api}/{diary.Id}", input)).Year);
        (await member.DeleteAsync($"{Api}/{diary.Id}")).EnsureSuccessStatusCode();
        Assert.Null(await Admin.GetAsync<SettleStaffWorkDiaryDto>($"{Api}/{diary.Id}"));
    }

    [Fact]
    public async Task Lists_give_the_diaries_in_full_and_short_forms()
    {
        var diary = await DiaryAsync(await Admin.StaffAsync(Unique("Listed")));
        Assert.Contains((await Admin.GetAsync<PagedResultDto<SettleStaffWorkDiaryDto>>($"{Api}?MaxResultCount=1000")).Items, x => x.Id == diary.Id);
        // The default list and each short route, read as the select DTO, must all contain the new
        // diary with its staff name.
        foreach (var route in new[] { "select", "table", "table-list" })
        {
            var page = await Admin.GetAsync<PagedResultDto<SettleStaffWorkDiarySelectDto>>($"{Api}/{route}?MaxResultCount=1000&Sorting=Year");
            Assert.Contains(page.Items, x => x.Id == diary.Id && x.StaffName == diary.StaffName);
        }
        // Only the true answer of refresh-all is checked.
        Assert.True(await Admin.PostAsync<bool>($"{Api}/refresh-all"));
    }

    [Fact]
    public async Task WorkDiaries_filter_through_the_staff_and_carry_its_title_level_department_and_working_flag()
    {
        var company = Guid.NewGuid();
        var department = Guid.NewGuid();
        var cascade = Unique(".");
        // Only this staff member has a department, while the diaries below are posted with a
        // company but no department, so the DepartmentId filter can only match through the staff.
        var working = await Admin.PostAsync<SettleStaffDto>("/api/app/settle-staff", new CreateUpdateSettleStaffDto
        {
            Name = Unique("Work"), CompanyId = company, DepartmentId = department, Department = "Dep", TitleLevel = "高级", FlagWorking = true,
        });
        var left = await Admin.StaffAsync(Unique("Left"), "中级", company);
        // StaffAsync always creates working staff, so the flag is cleared in the table directly to
        // get a staff member who has left.
        await app.SqlAsync("""UPDATE "SettleStaffs" SET "FlagWorking" = false WHERE "Id" = @p0""", left.Id);
        // Only first carries a cascade, and the organization user at the end must see nothing
        // else.
        var first = await Admin.PostAsync<SettleStaffWorkDiaryDto>(Api, new CreateUpdateSettleStaffWorkDiaryDto { StaffId = working.Id, CompanyId = company, Year = 2025, CascadeId = cascade });
        var second = await Admin.PostAsync<SettleStaffWorkDiaryDto>(Api, new CreateUpdateSettleStaffWorkDiaryDto { StaffId = working.Id, CompanyId = company, Year = 2026 });
        var third = await Admin.PostAsync<SettleStaffWorkDiaryDto>(Api, new CreateUpdateSettleStaffWorkDiaryDto { StaffId = left.Id, CompanyId = company, Year = 2026 });
        // SelectTypes is a JSON object of filters, escaped into the query string, and the results
        // are sorted by Year, then Id.
        async Task<Guid[]> Ids(string selectTypes, HttpClient client = null) => (await (client ?? Admin).GetAsync<PagedResultDto<SettleStaffWorkDiaryDto>>(
            $"{Api}/work-diaries?MaxResultCount=1000&Sorting=Year,Id&SelectTypes={Uri.EscapeDataString(selectTypes)}")).Items.Select(x => x.Id).ToArray();

        Assert.Equal([first.Id, second.Id, third.Id], await Ids($$"""{"CompanyId":"{{company}}"}"""));
        // Adding Year 2026 to the company drops first, which is for 2025.
        Assert.Equal([second.Id, third.Id], await Ids($$"""{"CompanyId":"{{company}}","Year":2026}"""));
        Assert.Equal([first.Id, second.Id], await Ids($$"""{"DepartmentId":"{{department}}"}"""));
        // "中级" was given only to the left staff member, so only third matches.
        Assert.Equal([third.Id], await Ids($$"""{"CompanyId":"{{company}}","TitleLevel":"中级"}"""));
        // "在职" picks the diaries of the staff member whose flag is true, and "离职" picks the one
        // whose flag the SQL cleared.
        Assert.Equal([first.Id, second.Id], await Ids($$"""{"CompanyId":"{{company}}","WorkingStatus":"在职"}"""));
        Assert.Equal([third.Id], await Ids($$"""{"CompanyId":"{{company}}","WorkingStatus":"离职"}"""));
        // The same company filter, sent by a user of first's cascade, returns first alone, so the
        // cascade limit holds on this route too.
        Assert.Equal([first.Id], await Ids($$"""{"CompanyId":"{{company}}"}""", await app.OrganizationUserAsync(cascade, Permissions)));

        var diaries = await DiariesAsync(working);
        Assert.Equal([second.Id, first.Id], diaries.OrderByDescending(x => x.Year).Select(x => x.Id));
        // Each diary carries the staff member's title, department and working flag, though none of
        // these were posted with it.
        Assert.All(diaries, x => Assert.Equal(("高级", "Dep", true), (x.TitleLevel, x.Department, x.FlagWorking)));
    }

    [Fact]
    public async Task WorkDiaries_give_the_page_when_a_diary_has_no_staff_row_in_the_staff_query()
    {
        var company = Guid.NewGuid();
        var staff = await Admin.StaffAsync(Unique("Here"), "中级", company);
        // The moved staff member has no company while its diary names one. The page must still
        // list that diary, with a null title and a false flag in place of staff data.
        var moved = await Admin.StaffAsync(Unique("Moved"));
        var here = await Admin.PostAsync<SettleStaffWorkDiaryDto>(Api, new CreateUpdateSettleStaffWorkDiaryDto { StaffId = staff.Id, CompanyId = company, Year = 2026 });
        var left = await Admin.PostAsync<SettleStaffWorkDiaryDto>(Api, new CreateUpdateSettleStaffWorkDiaryDto { StaffId = moved.Id, CompanyId = company, Year = 2026 });

        var page = await Admin.GetAsync<PagedResultDto<SettleStaffWorkDiaryDto>>(
            $"{Api}/work-diaries?MaxResultCount=1000&SelectTypes={Uri.EscapeDataString($$"""{"CompanyId":"{{company}}"}""")}");
        // The OrderBy puts the diary of the matching staff first, because false sorts before true.
        Assert.Equal([(here.Id, "中级", true), (left.Id, null, false)],
            page.Items.OrderBy(x => x.Id == left.Id).Select(x => (x.Id, x.TitleLevel, x.FlagWorking)));
    }

    [Fact]
    public async Task Batch_create_update_and_delete_work_within_the_cascade()
    {
        var staff = await Admin.StaffAsync(Unique("Batch"));
        var cascade = Unique(".");
        // /list and /many both take an array and return a page. The second row is put in
        // ".other.", outside the user's cascade.
        var posted = (await Admin.PostAsync<PagedResultDto<SettleStaffWorkDiaryDto>>($"{Api}/list",
            new[] { new CreateUpdateSettleStaffWorkDiaryDto { StaffId = staff.Id, Year = 2024, CascadeId = cascade } })).Items.Single();
        var many = (await Admin.PostAsync<PagedResultDto<SettleStaffWorkDiaryDto>>($"{Api}/many",
            new[] { new CreateUpdateSettleStaffWorkDiaryDto { StaffId = staff.Id, Year = 2025, CascadeId = ".other." } })).Items.Single();
        var user = await app.OrganizationUserAsync(cascade, Permissions);

        // Both rows get LogMay 0b11 with only "LogMay" named in Props. The user's put returns just
        // the row of its own cascade and leaves the ".other." row out.
        posted.LogMay = many.LogMay = 0b11;
        var put = await user.PutAsync<PagedResultDto<SettleStaffWorkDiaryDto>>($"{Api}/list", new SettleStaffWorkDiaryAppService.PutListDto { Dtos = [posted, many], Props = ["LogMay"] });
        Assert.Equal([(posted.Id, 0b11)], put.Items.Select(x => (x.Id, x.LogMay)));
        many.WorkMaySum = 2;
        // With no Props given, the admin's put returns the row with WorkMaySum 2.
        Assert.Equal(2, (await Admin.PutAsync<PagedResultDto<SettleStaffWorkDiaryDto>>($"{Api}/list", new SettleStaffWorkDiaryAppService.PutListDto { Dtos = [many] })).Items.Single().WorkMaySum);

        // The ids are bound from input[i].Id. The user's delete reports true for both rows, but
        // only the row in its cascade goes.
        Assert.True(await user.DeleteAsync<bool>($"{Api}/list?input[0].Id={posted.Id}&input[1].Id={many.Id}"));
        Assert.Equal([many.Id], (await DiariesAsync(staff)).Select(x => x.Id));
        Assert.True(await Admin.DeleteAsync<bool>($"{Api}/at?input[0].Id={many.Id}"));
        Assert.Empty(await DiariesAsync(staff));
    }

    /// <summary>A staff member booked on two assignments of a project, in two years.</summary>
    private async Task<(SettleAssignmentDto Assignment, SettleStaffDto Staff)> BookedAsync(Guid? companyId = null)
    {
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("WD") });
        var assignment = await Admin.AssignmentAsync(project.Id, "A1");
        var other = await Admin.AssignmentAsync(project.Id, "A2");
        var staff = await Admin.StaffAsync(Unique("Booked"), companyId: companyId);
        // March 2026 is booked on both assignments with overlapping days: 0b0011 is days 1-2 and
        // 0b0110 is days 2-3. A December 2026 day on A1 and a January 2025 day on A2 each add one
        // day.
        await Admin.BookAsync(assignment, staff, 2026, 3, 0b0011);
        await Admin.BookAsync(other, staff, 2026, 3, 0b0110);
        await Admin.BookAsync(assignment, staff, 2026, 12, 0b1);
        await Admin.BookAsync(other, staff, 2025, 1, 0b1);
        return (assignment, staff);
    }

    [Fact]
    public async Task Diaries_are_computed_from_the_rows_of_a_project_or_an_assignment()
    {
        var (assignment, staff) = await BookedAsync();
        var byProject = await Admin.GetAsync<List<CreateUpdateSettleStaffWorkDiaryDto>>($"{Api}/{assignment.ProjectId}/cal-work-diary");
        // Across the project, the two March masks are ORed into 0b0111, so WorkMarchSum is 3 and
        // not the 4 set bits of both masks added. 2025 holds only its January day.
        Assert.Equal([(2025, 0, 0, 1), (2026, 0b0111, 1, 0)], byProject.OrderBy(x => x.Year).Select(x => (x.Year, x.LogMarch, x.WorkDecemberSum, x.WorkJanuarySum)));
        Assert.Equal(3, byProject.Single(x => x.Year == 2026).WorkMarchSum);
        // With flagProject=false the id is read as an assignment: A1's March and December bookings
        // form a single 2026 row with 0b0011, and A2's 2025 day is absent.
        var byAssignment = await Admin.GetAsync<List<CreateUpdateSettleStaffWorkDiaryDto>>($"{Api}/{assignment.Id}/cal-work-diary?flagProject=false");
        Assert.Equal([(2026, 0b0011, staff.Id)], byAssignment.Select(x => (x.Year, x.LogMarch, x.StaffId.Value)));
        // The compute route returns rows but stores none.
        Assert.Empty(await DiariesAsync(staff));
    }

    [Fact]
    public async Task SaveByProject_and_SettleCalculate_insert_new_diaries_and_merge_stored_ones()
    {
        var (assignment, staff) = await BookedAsync();
        // This stored 2026 diary marks day 4 of March.
        await DiaryAsync(staff, 2026, logMarch: 0b1000);

        Assert.True(await Admin.PostAsync<bool>($"{Api}/save-by-project?projectId={assignment.ProjectId}"));
        // The stored row is merged, not replaced: 0b1000 | 0b0111 = 0b1111, so March counts 4 days
        // and January 0. 2025 is inserted with its one January day.
        Assert.Equal([(2025, 0, 1), (2026, 0b1111, 4)], (await DiariesAsync(staff)).Select(x => (x.Year, x.LogMarch, x.WorkMarchSum + x.WorkJanuarySum)));

        var (other, fresh) = await BookedAsync();
        // With no stored diaries for this staff member, settle-calculate inserts both years
        // exactly as computed.
        Assert.True(await Admin.PostAsync<bool>($"{Api}/settle-calculate?projectId={other.ProjectId}"));
        Assert.Equal([(2025, 0, 1, 0), (2026, 0b0111, 0, 1)],
            (await DiariesAsync(fresh)).Select(x => (x.Year, x.LogMarch, x.WorkJanuarySum, x.WorkDecemberSum)));
    }

    [Fact]
    public async Task Folding_into_a_stored_diary_keeps_its_cascade_id_and_company()
    {
        // Each route gets its own fresh project and staff member, so the two runs do not share
        // rows.
        foreach (var route in new[] { "save-by-project", "settle-calculate" })
        {
            var company = Guid.NewGuid();
            var (assignment, staff) = await BookedAsync();
            await Admin.PostAsync<SettleStaffWorkDiaryDto>(Api, new CreateUpdateSettleStaffWorkDiaryDto
            {
                StaffId = staff.Id, StaffName = staff.Name, CompanyId = company, Year = 2026, CascadeId = ".kept.", LogMarch = 0b1000,
            });

            Assert.True(await Admin.PostAsync<bool>($"{Api}/{route}?projectId={assignment.ProjectId}"));
            var stored = (await DiariesAsync(staff)).Single(x => x.Year == 2026);
            // After the merge, the mask combines both sources while the cascade id and company
            // stay as they were posted.
            Assert.Equal((0b1111, ".kept.", (Guid?)company), (stored.LogMarch, stored.CascadeId, stored.CompanyId));
        }
    }

    [Fact]
    public async Task A_company_year_is_rebuilt_for_each_of_its_staff()
    {
        var company = Guid.NewGuid();
        var (_, booked) = await BookedAsync(company);
        // The idle staff member belongs to the company but has no bookings.
        var idle = await Admin.StaffAsync(Unique("Idle"), companyId: company);
        await DiaryAsync(booked, 2026, logMarch: 0b1000);

        // The second route runs on the rows the first left, and each staff member must still end
        // with a single 2026 row.
        foreach (var route in new[] { "refresh-cal-save", "generate-staff-work-diary" })
        {
            Assert.True(await Admin.PostAsync<bool>($"{Api}/{route}?year=2026&companyId={company}"));
            // The stored 0b1000 is gone, so the year's row is rebuilt from bookings rather than
            // merged. It now carries the company, and the 2025 booking, outside the year, adds no
            // row.
            Assert.Equal([(2026, 0b0111, 3, company)], (await DiariesAsync(booked)).Select(x => (x.Year, x.LogMarch, x.WorkMarchSum, x.CompanyId.Value)));
            // Staff of the company without bookings still get a 2026 row, with an empty March
            // mask.
            Assert.Equal([(2026, 0)], (await DiariesAsync(idle)).Select(x => (x.Year, x.LogMarch)));
        }
    }

    [Fact]
    public async Task Duplicates_of_a_staff_member_and_year_are_folded_into_one()
    {
        var staff = await Admin.StaffAsync(Unique("Dup"));
        await DiaryAsync(staff, 2026, logMarch: 0b01);
        await DiaryAsync(staff, 2026, logMarch: 0b10);
        await DiaryAsync(staff, 2025, logMarch: 0b100);

        Assert.True(await Admin.PostAsync<bool>($"{Api}/check-duplicates"));
        // The two 2026 rows become one with 0b01 | 0b10 = 0b11 and a March count of 2, while the
        // lone 2025 row is left as it was.
        Assert.Equal([(2025, 0b100, 1), (2026, 0b11, 2)], (await DiariesAsync(staff)).Select(x => (x.Year, x.LogMarch, x.WorkMarchSum)));
    }
}
