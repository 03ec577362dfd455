/*
 * Checks the program's common endpoints and its per-organization row filtering through HTTP calls
 * made as an anonymous client, as the admin or as an organization user from AppFixture. Helpers
 * create companies and projects through the API as admin. All tests share one database, so list
 * checks look for known ids rather than counts.
 */
using System.Net;
using System.Net.Http.Json;
using Sylavex.ProjectManagement.Commons.Dtos;
using Sylavex.ProjectManagement.SettleCompanys.Dtos;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Volo.Abp.Application.Dtos;
using Xunit;

namespace Sylavex.ProjectManagement.Tests;

[Collection("app")]
public class CommonTests(AppFixture app)
{
    [Fact]
    public async Task Sample_value_is_given_to_anyone()
    {
        var dto = await app.Anonymous().GetFromJsonAsync<CommonDto>("/api/app/common/sample");
        Assert.Equal(42, dto.Value);
    }

    [Fact]
    public async Task Authorized_value_is_refused_without_sign_in_and_given_with_it()
    {
        // With no token the API answers 401, not a redirect to a sign-in page.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.Anonymous().GetAsync("/api/app/common/authorized")).StatusCode);
        var dto = await app.Admin.GetFromJsonAsync<CommonDto>("/api/app/common/authorized");
        Assert.Equal(42, dto.Value);
    }

    [Fact]
    public async Task Settle_status_is_that_of_the_project()
    {
        // Two projects with opposite FlagSettlement, so the endpoint must read the stored flag of
        // each rather than return a fixed answer.
        var settled = await CreateProjectAsync(flagSettlement: true);
        var open = await CreateProjectAsync(flagSettlement: false);
        Assert.True(await app.Admin.GetFromJsonAsync<bool>($"/api/app/common/{settled.Id}/project-settle-status"));
        Assert.False(await app.Admin.GetFromJsonAsync<bool>($"/api/app/common/{open.Id}/project-settle-status"));
    }

    [Fact]
    public async Task Uploaded_file_is_saved_and_its_path_returned()
    {
        // UTF-8 bytes with non-ASCII text and a newline, sent as form field "file" with file name
        // notes.txt.
        var content = new MultipartFormDataContent { { new ByteArrayContent("第一行\nline two"u8.ToArray()), "file", "notes.txt" } };
        var response = await app.Admin.PostAsync("/api/app/common/export-from-upload?modelName=SettleProject", content);
        response.EnsureSuccessStatusCode();
        var path = await response.Content.ReadAsStringAsync();
        // The path is relative to the process's working directory: upload, ProjectManagement, the
        // modelName from the query, then the file name; reading it back from the same directory
        // shows the bytes were stored unchanged.
        Assert.Equal(Path.Combine("upload", "ProjectManagement", "SettleProject", "notes.txt"), path);
        Assert.Equal("第一行\nline two"u8.ToArray(), await File.ReadAllBytesAsync(path));
    }

    [Fact]
    public async Task A_user_of_an_organization_sees_only_its_rows_and_admin_sees_all()
    {
        // A fresh cascade id per run; mine's cascade id starts with the user's and other's does
        // not.
        var cascade = $".{Guid.NewGuid():N}.";
        var mine = await PostCompanyAsync(cascade + "sub.");
        var other = await PostCompanyAsync(".other.");
        var user = await app.OrganizationUserAsync(cascade, "ProjectManagement.SettleCompany");

        // MaxResultCount=1000 keeps the default page size of 10 from cutting the list;
        // Assert.Equal on the sequence shows the user sees exactly one row.
        var seen = await user.GetFromJsonAsync<PagedResultDto<SettleCompanyDto>>("/api/app/settle-company?MaxResultCount=1000");
        Assert.Equal([mine.Id], seen.Items.Select(x => x.Id));
        var all = await app.Admin.GetFromJsonAsync<PagedResultDto<SettleCompanyDto>>("/api/app/settle-company?MaxResultCount=1000");
        // Contains rather than Equal, since other tests add companies of their own.
        Assert.Contains(all.Items, x => x.Id == other.Id);
        Assert.Contains(all.Items, x => x.Id == mine.Id);
    }

    private async Task<SettleCompanyDto> PostCompanyAsync(string cascadeId)
    {
        var response = await app.Admin.PostAsJsonAsync("/api/app/settle-company", new CreateUpdateSettleCompanyDto { Number = "C", Name = "Company", CascadeId = cascadeId });
        return await response.Content.ReadFromJsonAsync<SettleCompanyDto>();
    }

    private async Task<SettleProjectDto> CreateProjectAsync(bool flagSettlement)
    {
        var response = await app.Admin.PostAsJsonAsync("/api/app/settle-project", new CreateUpdateSettleProjectDto { Number = "S", Name = "Status", FlagSettlement = flagSettlement });
        return await response.Content.ReadFromJsonAsync<SettleProjectDto>();
    }
}
