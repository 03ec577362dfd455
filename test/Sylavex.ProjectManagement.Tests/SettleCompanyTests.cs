/*
 * Drives the settle-company HTTP API from end to end through the shared app fixture. It uses the
 * admin client and organization users that hold only some of the permissions. Each test creates
 * its own companies with Unique numbers or cascade ids and then reads them back, mostly through
 * ListAsync with a 1000-row page. The three tests cover single-row CRUD with permission checks,
 * list filtering, ordering and paging, and batch post, put and delete through the list routes
 * limited by cascade.
 */
using System.Net;
using System.Net.Http.Json;
using Sylavex.ProjectManagement.SettleCompanys;
using Sylavex.ProjectManagement.SettleCompanys.Dtos;
using Volo.Abp.Application.Dtos;
using Xunit;
using static Sylavex.ProjectManagement.Tests.TestData;

namespace Sylavex.ProjectManagement.Tests;

/// <summary>
/// The "app" xUnit collection gives every test the same AppFixture and runs them one after another.
/// Rows from other tests can still sit in the same database, so the assertions filter on this
/// test's own prefixes.
/// </summary>
[Collection("app")]
public class SettleCompanyTests(AppFixture app)
{
    private const string Api = "/api/app/settle-company";
    private HttpClient Admin => app.Admin;

    /// <summary>
    /// A page size of 1000 is meant to fetch every match in one call. The caller's query is
    /// appended after it.
    /// </summary>
    private async Task<SettleCompanyDto[]> ListAsync(HttpClient client, string query) =>
        (await client.GetAsync<PagedResultDto<SettleCompanyDto>>($"{Api}?MaxResultCount=1000&{query}")).Items.ToArray();

    [Fact]
    public async Task Crud_works_with_its_policies()
    {
        var company = await Admin.PostAsync<SettleCompanyDto>(Api, new CreateUpdateSettleCompanyDto { Number = Unique("CO"), Name = "Made" });
        var updated = await Admin.PutAsync<SettleCompanyDto>($"{Api}/{company.Id}", new CreateUpdateSettleCompanyDto { Number = company.Number, Name = "Changed" });
        Assert.Equal("Changed", (await Admin.GetAsync<SettleCompanyDto>($"{Api}/{company.Id}")).Name);
        Assert.Equal(updated.Id, company.Id);

        // This user holds only the base permission. Reading works, but delete and create both
        // answer 403.
        var reader = await app.OrganizationUserAsync(".", "ProjectManagement.SettleCompany");
        Assert.Equal("Changed", (await reader.GetAsync<SettleCompanyDto>($"{Api}/{company.Id}")).Name);
        Assert.Equal(HttpStatusCode.Forbidden, (await reader.DeleteAsync($"{Api}/{company.Id}")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await reader.PostAsJsonAsync(Api, new CreateUpdateSettleCompanyDto())).StatusCode);

        (await Admin.DeleteAsync($"{Api}/{company.Id}")).EnsureSuccessStatusCode();
        // After the admin delete, a get of the same id answers 404 rather than returning the row.
        Assert.Equal(HttpStatusCode.NotFound, (await Admin.GetAsync($"{Api}/{company.Id}")).StatusCode);
    }

    [Fact]
    public async Task List_filters_by_cascade_and_number_or_name_and_orders_by_number_descending()
    {
        var cascade = Unique(".");
        var prefix = Unique("LN");
        // Only c1 carries the new cascade id. The third row matches the prefix by name only, since
        // its number is unrelated.
        var c1 = await Admin.PostAsync<SettleCompanyDto>(Api, new CreateUpdateSettleCompanyDto { Number = prefix + "-1", Name = "One", CascadeId = cascade });
        var c2 = await Admin.PostAsync<SettleCompanyDto>(Api, new CreateUpdateSettleCompanyDto { Number = prefix + "-2", Name = "Two" });
        var named = await Admin.PostAsync<SettleCompanyDto>(Api, new CreateUpdateSettleCompanyDto { Number = Unique("X"), Name = prefix + " by name" });

        // The filter "prefix-" matches both numbers. Numbers sort descending, so "-2" comes before
        // "-1". The named row drops out because its name has a space after the prefix, not a
        // hyphen.
        Assert.Equal([c2.Id, c1.Id], (await ListAsync(Admin, $"Filter={prefix}-")).Select(x => x.Id));
        // Without the hyphen, the filter also hits the row whose Name starts with the prefix, so
        // the filter searches both number and name.
        Assert.Contains(named.Id, (await ListAsync(Admin, $"Filter={prefix}")).Select(x => x.Id));
        var user = await app.OrganizationUserAsync(cascade, "ProjectManagement.SettleCompany");
        // A user scoped to the cascade sees only c1, even though c2 matches the same filter.
        Assert.Equal([c1.Id], (await ListAsync(user, $"Filter={prefix}")).Select(x => x.Id));
        foreach (var route in new[] { "select", "table" })
        {
            var page = await Admin.GetAsync<PagedResultDto<SettleCompanySelectDto>>($"{Api}/{route}?Filter={prefix}-&MaxResultCount=1");
            // With two matches and MaxResultCount=1, TotalCount is still 2 and the single item is
            // c2, the highest number.
            Assert.Equal((2, c2.Number), (page.TotalCount, page.Items.Single().Number));
        }
        Assert.True(await Admin.PostAsync<bool>($"{Api}/refresh-all"));
    }

    [Fact]
    public async Task Lists_are_posted_put_and_deleted_within_the_cascade()
    {
        var cascade = Unique(".");
        // One post creates two companies in different cascades. Items holds the created rows in
        // input order.
        var posted = (await Admin.PostAsync<PagedResultDto<SettleCompanyDto>>($"{Api}/list", new[]
        {
            new CreateUpdateSettleCompanyDto { Number = Unique("PL"), Name = "Mine", CascadeId = cascade },
            new CreateUpdateSettleCompanyDto { Number = Unique("PL"), Name = "Other", CascadeId = ".other." },
        })).Items;
        var user = await app.OrganizationUserAsync(cascade, "ProjectManagement.SettleCompany", "ProjectManagement.SettleCompany.Update", "ProjectManagement.SettleCompany.Delete");

        foreach (var dto in posted) dto.Name = "Renamed";
        // Both rows are sent, but Props limits the copy to Name. The result holds only posted[0],
        // because posted[1] lies outside the user's cascade.
        var put = await user.PutAsync<PagedResultDto<SettleCompanyDto>>($"{Api}/list", new SettleCompanyAppService.PutListDto { Dtos = [.. posted], Props = ["Name"] });
        Assert.Equal([posted[0].Id], put.Items.Select(x => x.Id));
        // With the Id cleared and FlagGuid false, the put finds the row by Number. The admin
        // rename of the other-cascade row then succeeds.
        posted[1].Id = Guid.Empty;
        var byNumber = await Admin.PutAsync<PagedResultDto<SettleCompanyDto>>($"{Api}/list", new SettleCompanyAppService.PutListDto { Dtos = [posted[1]], Props = ["Name"], FlagGuid = false });
        Assert.Equal("Renamed", byNumber.Items.Single().Name);

        var ids = (await ListAsync(Admin, "Filter=Renamed")).Where(x => x.Number == posted[0].Number || x.Number == posted[1].Number).Select(x => x.Id).ToArray();
        // The ids bind to the delete as input[0].Id=...&input[1].Id=....
        var query = string.Join("&", ids.Select((id, i) => $"input[{i}].Id={id}"));
        // The call answers true even though only the row inside the user's cascade is removed, as
        // the Contains check below shows.
        Assert.True(await user.DeleteAsync<bool>($"{Api}/list?{query}"));
        var left = await ListAsync(Admin, "Filter=Renamed");
        Assert.DoesNotContain(left, x => x.Number == posted[0].Number);
        Assert.Contains(left, x => x.Number == posted[1].Number);
    }
}
