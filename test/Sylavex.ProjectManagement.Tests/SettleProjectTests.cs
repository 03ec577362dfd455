/*
 * Drives the settle-project HTTP API through the admin client and through organization users
 * limited to a cascade id and some permissions. Projects are built with fixture helpers, and
 * assignments, staff and month bookings are added where a test needs settlement figures. The
 * checks show how cascade ids are chosen on create, update and import. They cover settlement
 * figures recomputed from booked day masks and priced per title level, the rules for refusing
 * deletes, list filters and ordering, batch updates, member lists and staff name lookup. Outsiders
 * are shown to get null, empty, 204 or 404 results rather than changes.
 */
using System.Net;
using System.Net.Http.Json;
using Sylavex.ProjectManagement.SettleAssignments.Dtos;
using Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;
using Sylavex.ProjectManagement.SettleProjects;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Sylavex.ProjectManagement.SettleStaffs.Dtos;
using Volo.Abp.Application.Dtos;
using Xunit;
using static Sylavex.ProjectManagement.Tests.TestData;

namespace Sylavex.ProjectManagement.Tests;

[Collection("app")]
public class SettleProjectTests(AppFixture app)
{
    private const string Api = "/api/app/settle-project";
    private HttpClient Admin => app.Admin;

    /// <summary>
    /// The whole page is returned, not only Items, so tests can check TotalCount as well.
    /// </summary>
    private Task<PagedResultDto<SettleProjectDto>> ListAsync(HttpClient client, string query) =>
        client.GetAsync<PagedResultDto<SettleProjectDto>>($"{Api}?MaxResultCount=1000&{query}");

    [Fact]
    public async Task Create_takes_the_cascade_id_of_the_owner_company()
    {
        var owner = await app.OrganizationAsync("Dept", null, ".create.dept.");
        // The input asks for ".given.", but the stored cascade is the owner company's. The owner
        // company wins over the CascadeId in the input.
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("C"), OwnerCompanyId = owner, CascadeId = ".given." });
        Assert.Equal(".create.dept.", project.CascadeId);
    }

    [Fact]
    public async Task Get_recomputes_the_settlement_from_the_month_masks_per_title_level()
    {
        // Prices are per day for each title level. The amount is the sum of price times days,
        // divided by 10000.
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto
        {
            Number = Unique("G"), PriceSeniorSum = 1500, PriceMiddleSum = 1000, PriceOtherSum = 500,
        });
        var first = await Admin.AssignmentAsync(project.Id, "A1");
        var second = await Admin.AssignmentAsync(project.Id, "A2");
        // The title string decides the bucket: the first counts as Senior and the second as
        // Middle. The third matches neither and lands in Other.
        var senior = await Admin.StaffAsync("Senior", "高级");
        var middle = await Admin.StaffAsync("Middle", "中级");
        var other = await Admin.StaffAsync("Other", "工程师");
        await Admin.BookAsync(first, senior, 2026, 3, 0b0111);
        await Admin.BookAsync(second, senior, 2026, 3, 0b1100); // day 3 again: 4 days in March
        await Admin.BookAsync(first, senior, 2026, 4, 0b1);
        await Admin.BookAsync(first, middle, 2026, 3, 0b11);
        await Admin.BookAsync(first, other, 2026, 3, 0b1);

        // March senior masks 0b0111 | 0b1100 give days 1–4, and April adds day 1, for 5 days from
        // one staff. Middle 0b11 gives 2 days and Other 0b1 gives 1 day.
        var dto = await Admin.GetAsync<SettleProjectDto>($"{Api}/{project.Id}");

        Assert.Equal((1, 5), (dto.SettlementSeniorSum, dto.SeniorSumDay));
        Assert.Equal((1, 2), (dto.SettlementMiddleSum, dto.MiddleSumDay));
        Assert.Equal((1, 1), (dto.SettlementOtherSum, dto.OtherSumDay));
        Assert.Equal((0, 0), (dto.SettlementProfessorSum, dto.ProfessorSumDay));
        // (1500×5 + 1000×2 + 500×1) / 10000 = 10000 / 10000 = 1. No one booked has a
        // professor-level title, so that pair stays zero.
        Assert.Equal((1500m * 5 + 1000m * 2 + 500m * 1) / 10000, dto.SettlementAmoun);
    }

    [Fact]
    public async Task Update_changes_nothing_outside_the_cascade_and_takes_the_owner_company_cascade_id()
    {
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("U"), Name = "Before", CascadeId = ".elsewhere." });
        var user = await app.OrganizationUserAsync(Unique("."), "ProjectManagement.SettleProject", "ProjectManagement.SettleProject.Update");
        var input = new CreateUpdateSettleProjectDto { Number = project.Number, Name = "After" };

        // A user outside ".elsewhere." gets null back from the put, and the stored name stays
        // "Before".
        Assert.Null(await user.PutAsync<SettleProjectDto>($"{Api}/{project.Id}", input));
        Assert.Equal("Before", (await ListAsync(Admin, $"Filter={project.Number}")).Items.Single().Name);

        // Setting an owner company on the same input makes the admin update take ".update.dept."
        // as the cascade id.
        input.OwnerCompanyId = await app.OrganizationAsync("Dept", null, ".update.dept.");
        var updated = await Admin.PutAsync<SettleProjectDto>($"{Api}/{project.Id}", input);
        Assert.Equal(("After", ".update.dept."), (updated.Name, updated.CascadeId));
    }

    [Fact]
    public async Task Delete_is_refused_while_assignments_hang_on_the_project_or_when_it_is_settled()
    {
        var withAssignment = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("D") });
        await Admin.AssignmentAsync(withAssignment.Id);
        var settled = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("D"), FlagSettlement = true });
        var plain = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("D") });
        var outsider = await app.OrganizationUserAsync(Unique("."), "ProjectManagement.SettleProject", "ProjectManagement.SettleProject.Delete");
        (await outsider.DeleteAsync($"{Api}/{plain.Id}")).EnsureSuccessStatusCode();
        Assert.Equal(1, (await ListAsync(Admin, $"Filter={plain.Number}")).TotalCount);

        // A project that has an assignment is refused with one message, and a project whose
        // FlagSettlement is true is refused with another.
        Assert.Equal("该项目已存在结算任务不可删除。", await Admin.DeleteAsync($"{Api}/{withAssignment.Id}").RefusalAsync());
        Assert.Equal("该项目已结束不可删除。", await Admin.DeleteAsync($"{Api}/{settled.Id}").RefusalAsync());
        (await Admin.DeleteAsync($"{Api}/{plain.Id}")).EnsureSuccessStatusCode();
        Assert.Equal(0, (await ListAsync(Admin, $"Filter={plain.Number}")).TotalCount);
    }

    [Fact]
    public async Task List_filters_by_cascade_text_and_select_types_and_pages_by_number_descending()
    {
        var prefix = Unique("L");
        var cascade = Unique(".");
        Guid build = Guid.NewGuid(), department = Guid.NewGuid();
        // p1 is settled and has build and owner ids, p2 shares the build id and has the cascade,
        // and p3 has neither.
        var p1 = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = prefix + "-1", FlagSettlement = true, BuildCompanyId = build, OwnerCompanyId = department });
        var p2 = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = prefix + "-2", BuildCompanyId = build, CascadeId = cascade });
        var p3 = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = prefix + "-3" });

        async Task<Guid[]> Ids(string query, HttpClient client = null) =>
            (await ListAsync(client ?? Admin, $"Filter={prefix}&{query}")).Items.Select(x => x.Id).ToArray();
        // SelectTypes is a JSON object of filters, URL-escaped into the query.
        string Select(string json) => "SelectTypes=" + Uri.EscapeDataString(json);

        // Numbers sort descending, so "-3", "-2", "-1".
        Assert.Equal([p3.Id, p2.Id, p1.Id], await Ids(""));
        var page = await Admin.GetAsync<PagedResultDto<SettleProjectDto>>($"{Api}?Filter={prefix}&SkipCount=2&MaxResultCount=2");
        // Skip 2 with a page of 2 leaves only p1, while TotalCount still counts all 3 matches.
        Assert.Equal((3, p1.Id), (page.TotalCount, page.Items.Single().Id));
        Assert.Equal([p2.Id, p1.Id], await Ids(Select($$"""{"BuildCompanyId":"{{build}}"}""")));
        // The first SettlementStatus value selects FlagSettlement true and the second selects
        // false.
        Assert.Equal([p1.Id], await Ids(Select("""{"SettlementStatus":"已结"}""")));
        Assert.Equal([p3.Id, p2.Id], await Ids(Select("""{"SettlementStatus":"未结"}""")));
        // DepartmentId is matched against OwnerCompanyId.
        Assert.Equal([p1.Id], await Ids(Select($$"""{"DepartmentId":"{{department}}"}""")));

        var user = await app.OrganizationUserAsync(cascade, "ProjectManagement.SettleProject");
        Assert.Equal([p2.Id], await Ids("", user));
    }

    [Fact]
    public async Task Select_and_table_lists_give_the_short_forms()
    {
        var prefix = Unique("S");
        var cascade = Unique(".");
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = prefix, Name = "Short form", NameShort = "SF", CascadeId = cascade });
        // The second project has no cascade, so only the admin sees it.
        await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = prefix + "-2" });
        var user = await app.OrganizationUserAsync(cascade, "ProjectManagement.SettleProject");

        // These three list the projects of the caller's scope.
        foreach (var route in new[] { "select", "table", "table-list" })
        {
            var all = await Admin.GetAsync<PagedResultDto<SettleProjectSelectDto>>($"{Api}/{route}?MaxResultCount=1000");
            Assert.Contains(all.Items, x => x.Id == project.Id && x.Number == prefix && x.Name == "Short form");
            Assert.Equal([project.Id], (await user.GetAsync<PagedResultDto<SettleProjectSelectDto>>($"{Api}/{route}")).Items.Select(x => x.Id));
        }
        // The select list is the filtered list; its total counts every match, not the page.
        var page = await Admin.GetAsync<PagedResultDto<SettleProjectSelectDto>>($"{Api}/select-list?Filter={prefix}&Sorting=Number&MaxResultCount=1");
        // Sorting=Number orders ascending here, so the plain prefix comes before prefix-2 on a
        // one-row page.
        Assert.Equal((2, project.Id), (page.TotalCount, page.Items.Single().Id));
    }

    [Fact]
    public async Task Refresh_stores_the_recomputed_settlement()
    {
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("R"), PriceJuniorSum = 400 });
        var assignment = await Admin.AssignmentAsync(project.Id);
        // Mask 0b1011 sets days 1, 2 and 4, which makes 3 junior days.
        await Admin.BookAsync(assignment, await Admin.StaffAsync("Junior", "助理"), 2026, 5, 0b1011);
        var gone = await Admin.StaffAsync("Gone");
        await Admin.BookAsync(assignment, gone, 2026, 5, 0b1);
        Assert.True(await Admin.DeleteAsync<bool>("/api/app/settle-staff/list", new[] { gone }));

        var refreshed = await Admin.PostAsync<SettleProjectDto>($"{Api}/{project.Id}/refresh");
        // 400 × 3 / 10000 = 0.12. The booking of the staff sent to the list delete still counts as
        // one Other staff, but no Other price is set, so it adds nothing to the amount.
        Assert.Equal((1, 3, 0.12m, 1), (refreshed.SettlementJuniorSum, refreshed.JuniorSumDay, refreshed.SettlementAmoun, refreshed.SettlementOtherSum));
        var stored = (await ListAsync(Admin, $"Filter={project.Number}")).Items.Single();
        // Reading the list back shows that refresh saved the recomputed figures, not just returned
        // them.
        Assert.Equal((1, 3, 0.12m), (stored.SettlementJuniorSum, stored.JuniorSumDay, stored.SettlementAmoun));
        Assert.True(await Admin.PostAsync<bool>($"{Api}/refresh-all"));
    }

    [Fact]
    public async Task Import_skips_repeated_names_fills_default_companies_and_finds_the_owner_company()
    {
        var build = await app.OrganizationAsync("Build", null, ".import.");
        var department = await app.OrganizationAsync("Dept", build, ".import.dept.");
        var existing = Unique("Exists");
        await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("I"), NameShort = existing, BuildCompanyId = build });
        string one = Unique("New"), two = Unique("New"), three = Unique("New");

        // The rows, in order: a new name with owner "Dept"; the same name again; a name already
        // stored; a name with an unknown owner; a name with no build company.
        var result = await Admin.PostAsync<PagedResultDto<SettleProjectDto>>($"{Api}/list", new[]
        {
            new CreateUpdateSettleProjectDto { NameShort = one, BuildCompanyId = build, OwnerCompanyNameShort = "Dept" },
            new CreateUpdateSettleProjectDto { NameShort = one, BuildCompanyId = build },
            new CreateUpdateSettleProjectDto { NameShort = existing, BuildCompanyId = build },
            new CreateUpdateSettleProjectDto { NameShort = two, BuildCompanyId = build, OwnerCompanyNameShort = "Nowhere" },
            new CreateUpdateSettleProjectDto { NameShort = three },
        });

        // The repeated name and the stored name are skipped. The other three come back in input
        // order.
        Assert.Equal([one, two, three], result.Items.Select(x => x.NameShort));
        // "Dept" resolves to the department under the build company, and the cascade id is taken
        // from it.
        Assert.Equal((department, ".import.dept."), (result.Items[0].OwnerCompanyId, result.Items[0].CascadeId));
        // An unknown owner keeps its short name with "-" appended, and the cascade falls back to
        // the build company's ".import.".
        Assert.Equal(("Nowhere-", ".import."), (result.Items[1].OwnerCompanyNameShort, result.Items[1].CascadeId));
        // A row with no build company gets this fixed default id and short name.
        Assert.Equal((Guid.Parse("3a16f674-3709-c4bd-f76f-468d7e9a1ab8"), "测试单位"), (result.Items[2].BuildCompanyId, result.Items[2].BuildCompanyNameShort));
        // Posting the third name again creates nothing, because it now exists.
        Assert.Empty((await Admin.PostAsync<PagedResultDto<SettleProjectDto>>($"{Api}/list", new[] { new CreateUpdateSettleProjectDto { NameShort = three } })).Items);
    }

    [Fact]
    public async Task Batch_update_matches_by_id_or_number_with_props_or_whole_dto_within_the_cascade()
    {
        var cascade = Unique(".");
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("B"), Name = "Old", NameShort = "Old", CascadeId = cascade });
        var change = new SettleProjectDto { Id = project.Id, Number = project.Number, Name = "ByProps", NameShort = "Ignored", CascadeId = cascade };

        var byProps = await Admin.PutAsync<PagedResultDto<SettleProjectDto>>($"{Api}/list", new SettleProjectAppService.PutListDto { Dtos = [change], Props = ["Name"] });
        // With Props ["Name"], only Name is copied, so NameShort stays "Old" despite "Ignored" in
        // the body.
        Assert.Equal(("ByProps", "Old"), (byProps.Items.Single().Name, byProps.Items.Single().NameShort));

        change.Id = Guid.Empty;
        change.Name = "ByNumber";
        // FlagGuid false with an empty Id matches the project by Number.
        var byNumber = await Admin.PutAsync<PagedResultDto<SettleProjectDto>>($"{Api}/list", new SettleProjectAppService.PutListDto { Dtos = [change], Props = ["Name"], FlagGuid = false });
        Assert.Equal("ByNumber", byNumber.Items.Single().Name);

        change.Id = project.Id;
        change.Name = "Whole";
        var outsider = await app.OrganizationUserAsync(Unique("."), "ProjectManagement.SettleProject", "ProjectManagement.SettleProject.Update");
        // Without Props the whole dto is applied, but a user outside the cascade gets an empty
        // result.
        Assert.Empty((await outsider.PutAsync<PagedResultDto<SettleProjectDto>>($"{Api}/list", new SettleProjectAppService.PutListDto { Dtos = [change] })).Items);
        var owner = await app.OrganizationUserAsync(cascade, "ProjectManagement.SettleProject", "ProjectManagement.SettleProject.Update");
        var whole = await owner.PutAsync<PagedResultDto<SettleProjectDto>>($"{Api}/list", new SettleProjectAppService.PutListDto { Dtos = [change] });
        // For the user in the cascade, the whole-dto update copies NameShort as well.
        Assert.Equal(("Whole", "Ignored"), (whole.Items.Single().Name, whole.Items.Single().NameShort));
    }

    [Fact]
    public async Task PutDeptmentInformList_moves_projects_to_a_company_and_department()
    {
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("M") });
        Guid company = Guid.NewGuid(), department = Guid.NewGuid();
        // The query names the target company, department and cascade, and the body lists the
        // projects to move.
        var query = $"CompanyId={company}&CompanyNameShort=Co&DepartmentId={department}&Department=Dep&CascadeId=.moved.";
        Assert.True(await Admin.PutAsync<bool>($"{Api}/deptment-inform-list?{query}", new[] { project }));

        var moved = (await ListAsync(Admin, $"Filter={project.Number}")).Items.Single();
        // The company goes to the Build fields and the department to the Owner fields.
        Assert.Equal((company, "Co", department, "Dep", ".moved."),
            (moved.BuildCompanyId, moved.BuildCompanyNameShort, moved.OwnerCompanyId, moved.OwnerCompanyNameShort, moved.CascadeId));
    }

    [Fact]
    public async Task Project_members_are_replaced_listed_and_cleared()
    {
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("P") });
        var first = await Admin.StaffAsync(Unique("First"));
        var second = await Admin.StaffAsync(Unique("Second"));
        async Task<Guid[]> Members(string route) => (await Admin.GetAsync<List<SettleStaffDto>>($"{Api}/{project.Id}/{route}")).Select(x => x.Id).ToArray();

        await Admin.PostAsync<object>($"{Api}/project-staff-list", new[] { new ProjectStaffDto { ProjectId = project.Id, StaffId = first.Id } });
        await Admin.PostAsync<object>($"{Api}/project-staff-list", new[] { new ProjectStaffDto { ProjectId = project.Id, StaffId = second.Id } });
        // The second post replaces the first member rather than adding to it. The "staffs" route
        // returns the same list.
        Assert.Equal([second.Id], await Members("project-staff-list"));
        Assert.Equal([second.Id], await Members("staffs"));
        await Admin.DeleteAsync<object>($"{Api}/{project.Id}/project-staff-list");
        Assert.Empty(await Members("project-staff-list"));

        var assignment = await Admin.AssignmentAsync(project.Id);
        await Admin.BookAsync(assignment, first, 2026, 1, 1);
        await Admin.BookAsync(assignment, first, 2026, 2, 1);
        // Members are cleared, yet these routes return the staff booked on the project's
        // assignments. First appears once despite two months of bookings.
        Assert.Equal([first.Id], await Members("project-staff-list-by-assignment-staff"));
        Assert.Equal([first.Id], await Members("settle-staffs"));
    }

    [Fact]
    public async Task Staff_names_are_matched_within_the_build_company()
    {
        var company = Guid.NewGuid();
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("N"), BuildCompanyId = company });
        var jia = await Admin.StaffAsync("甲", companyId: company);
        var yi = await Admin.StaffAsync("乙", companyId: company);
        await Admin.StaffAsync("丙");

        // Names are split on a comma, a full-width comma or a tab. The third name belongs to a
        // staff outside the build company and is never returned.
        foreach (var names in new[] { "甲,乙,丙", "甲，乙", "甲\t乙" })
        {
            var found = await Admin.GetAsync<List<SettleStaffDto>>($"{Api}/import-project-staff-list?staffNames={Uri.EscapeDataString(names)}&projectId={project.Id}");
            Assert.Equal([jia.Id, yi.Id], found.Select(x => x.Id));
        }
        // This route applies the same company match, so only the second name is found.
        var byNames = await Admin.GetAsync<List<SettleStaffDto>>($"{Api}/staffs-by-names?staffNames={Uri.EscapeDataString("乙\t丙")}&projectId={project.Id}");
        Assert.Equal([yi.Id], byNames.Select(x => x.Id));
    }

    [Fact]
    public async Task Project_cascade_id_is_copied_onto_its_assignments_and_their_staff_rows()
    {
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("K"), CascadeId = ".project." });
        var assignment = await Admin.AssignmentAsync(project.Id, cascadeId: ".old.");
        var row = await Admin.BookAsync(assignment, await Admin.StaffAsync("Copied"), 2026, 6, 1, ".old.");

        // The project's cascade id is copied onto both the assignment and its staff row, replacing
        // ".old.".
        Assert.True(await Admin.PutAsync<bool>($"{Api}/{project.Id}/project-cascade-id"));
        Assert.Equal(".project.", (await Admin.GetAsync<SettleAssignmentDto>($"/api/app/settle-assignment/{assignment.Id}")).CascadeId);
        Assert.Equal(".project.", (await Admin.GetAsync<SettleAssignmentStaffDto>($"/api/app/settle-assignment-staff/{row.Id}")).CascadeId);
        Assert.True(await Admin.PutAsync<bool>($"{Api}/all-project-cascade-id"));
    }

    [Fact]
    public async Task Get_is_not_found_and_GetByProjectId_null_outside_the_cascade()
    {
        var project = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("Q"), CascadeId = ".by-id." });
        var user = await app.OrganizationUserAsync(Unique("."), "ProjectManagement.SettleProject");
        Assert.Equal(project.Number, (await Admin.GetAsync<SettleProjectDto>($"{Api}/{project.Id}/by-project-id")).Number);
        // For an outsider, by-project-id answers 204 with no body, while the plain get answers
        // 404.
        Assert.Equal(HttpStatusCode.NoContent, (await user.GetAsync($"{Api}/{project.Id}/by-project-id")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await user.GetAsync($"{Api}/{project.Id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Admin.GetAsync($"{Api}/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task BatchSave_adds_new_projects_and_replaces_the_listed_ones_of_the_user()
    {
        var cascade = Unique(".");
        var old = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("Old"), CascadeId = cascade });
        var changed = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("Changed"), CascadeId = cascade });
        var kept = await Admin.ProjectAsync(new CreateUpdateSettleProjectDto { Number = Unique("Kept"), CascadeId = ".not-mine." });
        var user = await app.OrganizationUserAsync(cascade, "ProjectManagement.SettleProject");
        changed.Name = "Saved";

        // The user sends one changed project and one new project. The result answers true.
        Assert.True(await user.PostAsync<bool>($"{Api}/batch-save", new[] { changed, new SettleProjectDto { Number = "New", CascadeId = cascade } }));
        var mine = (await ListAsync(user, "")).Items;
        // Numbers sort descending: the Old, New and Changed prefixes in that order. The unsent old
        // project is still listed.
        Assert.Equal([old.Number, "New", changed.Number], mine.Select(x => x.Number));
        Assert.Equal("Saved", mine.Single(x => x.Id == changed.Id).Name);
        // The project in another cascade is untouched.
        Assert.Single((await ListAsync(Admin, $"Filter={kept.Number}")).Items);
    }
}
