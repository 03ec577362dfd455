/*
 * Drives the settle-staff HTTP API through the admin client and users given the base, update and
 * delete permissions under a chosen cascade id. Staff cascade ids follow their company when a
 * company is given. A user's cascade id acts as a prefix: ".staff." reaches ".staff.co.".
 * Outsiders get null or unchanged rows even when their calls answer success. Further checks cover
 * list filters and department ordering, batch import by name, updates by props or whole dto, moves
 * between company and department, copying cascade ids to work diaries, and merging booked staff.
 */
using Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Sylavex.ProjectManagement.SettleStaffs;
using Sylavex.ProjectManagement.SettleStaffs.Dtos;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos;
using Volo.Abp.Application.Dtos;
using Xunit;
using static Sylavex.ProjectManagement.Tests.TestData;

namespace Sylavex.ProjectManagement.Tests;

[Collection("app")]
public class SettleStaffTests(AppFixture app)
{
    private const string Api = "/api/app/settle-staff";
    /// <summary>
    /// These three permissions let a user read, update and delete staff. The users differ only in
    /// cascade.
    /// </summary>
    private static readonly string[] Permissions =
        ["ProjectManagement.SettleStaff", "ProjectManagement.SettleStaff.Update", "ProjectManagement.SettleStaff.Delete"];
    private HttpClient Admin => app.Admin;

    private async Task<SettleStaffDto[]> ListAsync(HttpClient client, string query) =>
        (await client.GetAsync<PagedResultDto<SettleStaffDto>>($"{Api}?MaxResultCount=1000&{query}")).Items.ToArray();

    private Task<SettleStaffDto> StaffAsync(CreateUpdateSettleStaffDto input) => Admin.PostAsync<SettleStaffDto>(Api, input);

    [Fact]
    public async Task Create_and_update_take_the_cascade_id_of_the_company_and_outside_the_cascade_nothing_is_seen_or_changed()
    {
        var company = await app.OrganizationAsync("Co", null, ".staff.co.");
        var staff = await StaffAsync(new CreateUpdateSettleStaffDto { Name = "Made", CompanyId = company });
        // The staff takes the cascade of its company, not a value from the input.
        Assert.Equal(".staff.co.", staff.CascadeId);

        var outsider = await app.OrganizationUserAsync(Unique("."), Permissions);
        var input = new CreateUpdateSettleStaffDto { Name = "Changed", CompanyId = company };
        Assert.Null(await outsider.GetAsync<SettleStaffDto>($"{Api}/{staff.Id}"));
        Assert.Null(await outsider.PutAsync<SettleStaffDto>($"{Api}/{staff.Id}", input));
        (await outsider.DeleteAsync($"{Api}/{staff.Id}")).EnsureSuccessStatusCode();
        Assert.Equal("Made", (await Admin.GetAsync<SettleStaffDto>($"{Api}/{staff.Id}")).Name);

        // ".staff." is a prefix of ".staff.co.", so this user reaches the staff.
        var member = await app.OrganizationUserAsync(".staff.", Permissions);
        var updated = await member.PutAsync<SettleStaffDto>($"{Api}/{staff.Id}", input);
        Assert.Equal(("Changed", ".staff.co."), (updated.Name, updated.CascadeId));
        (await member.DeleteAsync($"{Api}/{staff.Id}")).EnsureSuccessStatusCode();
        Assert.Empty(await ListAsync(Admin, $"Filter={staff.Id}"));
    }

    [Fact]
    public async Task List_filters_by_cascade_text_and_select_types_and_orders_by_department_descending()
    {
        var name = Unique("L");
        var company = Guid.NewGuid();
        var department = Guid.NewGuid();
        var cascade = Unique(".");
        var a = await StaffAsync(new() { Name = name, Department = "A", CompanyId = company, DepartmentId = department, TitleLevel = "高级", FlagWorking = true, CascadeId = cascade });
        var b = await StaffAsync(new() { Name = name, Department = "B", CompanyId = company, TitleLevel = "中级" });
        var c = await StaffAsync(new() { Name = name, Department = "C", FlagWorking = true });
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("P"), BuildCompanyId = company });
        async Task<Guid[]> Ids(string selectTypes, HttpClient client = null) => (await ListAsync(client ?? Admin,
            $"Filter={name}&SelectTypes={Uri.EscapeDataString(selectTypes)}")).Select(x => x.Id).ToArray();

        // The order follows Department descending: C, B, A.
        Assert.Equal([c.Id, b.Id, a.Id], await Ids(""));
        // ProjectId selects staff whose company is the project's build company, so a and b but not
        // c.
        Assert.Equal([b.Id, a.Id], await Ids($$"""{"ProjectId":"{{project.Id}}"}"""));
        Assert.Equal([b.Id, a.Id], await Ids($$"""{"CompanyId":"{{company}}"}"""));
        Assert.Equal([a.Id], await Ids($$"""{"DepartmentId":"{{department}}"}"""));
        // The first WorkingStatus value selects FlagWorking true and the second selects false.
        Assert.Equal([c.Id, a.Id], await Ids("""{"WorkingStatus":"在职"}"""));
        Assert.Equal([b.Id], await Ids("""{"WorkingStatus":"离职"}"""));
        Assert.Equal([b.Id], await Ids("""{"TitleLevel":"中级"}"""));
        // Only a carries the user's cascade.
        Assert.Equal([a.Id], await Ids("", await app.OrganizationUserAsync(cascade, Permissions)));
        var page = await Admin.GetAsync<PagedResultDto<SettleStaffDto>>($"{Api}?Filter={name}&SkipCount=1&MaxResultCount=1");
        // Skipping one row of C, B, A leaves b, while TotalCount stays 3.
        Assert.Equal((3, b.Id), (page.TotalCount, page.Items.Single().Id));
        foreach (var route in new[] { "select", "table" })
        {
            var shortForm = await Admin.GetAsync<PagedResultDto<SettleStaffSelectDto>>($"{Api}/{route}?Filter={name}&MaxResultCount=1");
            Assert.Equal((3, c.Id, name), (shortForm.TotalCount, shortForm.Items.Single().Id, shortForm.Items.Single().Name));
        }
        Assert.True(await Admin.PostAsync<bool>($"{Api}/refresh-all"));
    }

    [Fact]
    public async Task PostList_skips_repeated_names_and_finds_company_cascade_and_department()
    {
        var company = await app.OrganizationAsync("Co", null, ".post.");
        var department = await app.OrganizationAsync("Dept", company, ".post.dept.");
        var existing = await StaffAsync(new() { Name = Unique("Old"), CompanyId = company });
        string one = Unique("New"), two = Unique("New");

        var posted = (await Admin.PostAsync<PagedResultDto<SettleStaffDto>>($"{Api}/list", new CreateUpdateSettleStaffDto[]
        {
            new() { Name = one, CompanyId = company, Department = "Dept" },
            new() { Name = one, CompanyId = company },
            new() { Name = existing.Name, CompanyId = company },
            new() { Name = two, CompanyId = company, Department = "Nowhere" },
            new() { Name = one, CompanyId = Guid.NewGuid() },
        })).Items;

        // The repeated name in the same company and the stored name are skipped. The same name
        // under another company is added again.
        Assert.Equal([one, two, one], posted.Select(x => x.Name));
        Assert.Equal((department, ".post.dept."), (posted[0].DepartmentId, posted[0].CascadeId));
        // The unknown department gets "-" appended, and the cascade falls back to the company's
        // ".post.".
        Assert.Equal(("Nowhere-", ".post."), (posted[1].Department, posted[1].CascadeId));
    }

    [Fact]
    public async Task PutList_updates_within_the_cascade_and_PutDeptmentInformList_moves_staff()
    {
        var cascade = Unique(".");
        var mine = await StaffAsync(new() { Name = "Mine", CascadeId = cascade });
        var other = await StaffAsync(new() { Name = "Other", CascadeId = ".other." });
        var user = await app.OrganizationUserAsync(cascade, Permissions);
        mine.Name = other.Name = "Renamed";

        var put = await user.PutAsync<PagedResultDto<SettleStaffDto>>($"{Api}/list", new SettleStaffAppService.PutListDto { Dtos = [mine, other], Props = ["Name"] });
        // Both rows are sent with Props ["Name"], but only the one in the user's cascade is
        // updated.
        Assert.Equal([mine.Id], put.Items.Select(x => x.Id));
        other.Degree = "Whole";
        // Without Props the admin's put copies the whole dto, including Degree.
        Assert.Equal("Whole", (await Admin.PutAsync<PagedResultDto<SettleStaffDto>>($"{Api}/list", new SettleStaffAppService.PutListDto { Dtos = [other] })).Items.Single().Degree);

        Guid company = Guid.NewGuid(), department = Guid.NewGuid();
        Assert.True(await Admin.PutAsync<bool>($"{Api}/deptment-inform-list?CompanyId={company}&CompanyNameShort=Co&DepartmentId={department}&Department=Dep&CascadeId=.moved.", new[] { mine }));
        var moved = await Admin.GetAsync<SettleStaffDto>($"{Api}/{mine.Id}");
        Assert.Equal((company, "Co", department, "Dep", ".moved."), (moved.CompanyId, moved.CompanyNameShort, moved.DepartmentId, moved.Department, moved.CascadeId));
    }

    [Fact]
    public async Task DeleteList_deletes_the_staff_of_the_body_within_the_cascade()
    {
        var cascade = Unique(".");
        var mine = await StaffAsync(new() { Name = Unique("Del"), CascadeId = cascade });
        var other = await StaffAsync(new() { Name = Unique("Del"), CascadeId = ".other." });
        var user = await app.OrganizationUserAsync(cascade, Permissions);
        other.CascadeId = cascade; // the body's cascade id is not the stored one

        // The stored cascade decides, so only mine is deleted and other survives. The call still
        // answers true.
        Assert.True(await user.DeleteAsync<bool>($"{Api}/list", new[] { mine, other }));
        Assert.Null(await Admin.GetAsync<SettleStaffDto>($"{Api}/{mine.Id}"));
        Assert.Equal(other.Name, (await Admin.GetAsync<SettleStaffDto>($"{Api}/{other.Id}")).Name);
    }

    [Fact]
    public async Task PostStaffList_adds_the_named_staff_to_the_default_company_once()
    {
        var name = Unique("Named");
        var added = await Admin.PostAsync<PagedResultDto<SettleStaffDto>>($"{Api}/staff-list", new[] { name, name });
        // The name given twice is added once, under this fixed default company id. Sending it
        // again adds nothing.
        Assert.Equal((name, Guid.Parse("3a16f674-3709-c4bd-f76f-468d7e9a1ab8")), (added.Items.Single().Name, added.Items.Single().CompanyId.Value));
        Assert.Empty((await Admin.PostAsync<PagedResultDto<SettleStaffDto>>($"{Api}/staff-list", new[] { name })).Items);
    }

    [Fact]
    public async Task Staff_cascade_id_is_copied_onto_the_work_diaries()
    {
        var staff = await StaffAsync(new() { Name = Unique("Diary"), CascadeId = ".staff-diary." });
        var diary = await Admin.PostAsync<SettleStaffWorkDiaryDto>("/api/app/settle-staff-work-diary",
            new CreateUpdateSettleStaffWorkDiaryDto { StaffId = staff.Id, Year = 2026, CascadeId = ".old." });

        // The staff's cascade id replaces ".old." on its work diary.
        Assert.True(await Admin.PutAsync<bool>($"{Api}/{staff.Id}/staff-cascade-id"));
        Assert.Equal(".staff-diary.", (await Admin.GetAsync<SettleStaffWorkDiaryDto>($"/api/app/settle-staff-work-diary/{diary.Id}")).CascadeId);
        Assert.True(await Admin.PutAsync<bool>($"{Api}/all-staff-cascade-id"));
    }

    [Fact]
    public async Task MergeStaff_moves_the_rows_to_the_kept_staff_of_the_same_company_and_deletes_the_merged()
    {
        var company = Guid.NewGuid();
        var kept = await Admin.StaffAsync(Unique("Kept"), companyId: company);
        var merged = await Admin.StaffAsync(Unique("Merged"), companyId: company);
        var elsewhere = await Admin.StaffAsync(Unique("Elsewhere"));
        var assignment = await Admin.AssignmentAsync((await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("MS") })).Id);
        var row = await Admin.BookAsync(assignment, merged, 2026, 2, 1);
        (await Admin.DeleteAsync($"{Api}/{merged.Id}")).EnsureSuccessStatusCode();
        Assert.Equal(merged.Name, (await Admin.GetAsync<SettleStaffDto>($"{Api}/{merged.Id}")).Name); // booked staff are kept

        // Merging fails for a staff of another company and for an unknown id.
        Assert.False(await Admin.DeleteAsync<bool>($"{Api}/merge-staff?staffId={kept.Id}&mergeId={elsewhere.Id}"));
        Assert.False(await Admin.DeleteAsync<bool>($"{Api}/merge-staff?staffId={kept.Id}&mergeId={Guid.NewGuid()}"));
        Assert.True(await Admin.DeleteAsync<bool>($"{Api}/merge-staff?staffId={kept.Id}&mergeId={merged.Id}"));
        // The booking row now points to the kept staff, and the merged staff is gone.
        Assert.Equal(kept.Id, (await Admin.GetAsync<SettleAssignmentStaffDto>($"/api/app/settle-assignment-staff/{row.Id}")).StaffId);
        Assert.Null(await Admin.GetAsync<SettleStaffDto>($"{Api}/{merged.Id}"));
    }
}
