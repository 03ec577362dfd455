/*
 * Registers the AutoMapper maps between each settlement entity and its DTOs, repeating one pattern
 * per entity group. Each entity maps to and from its full DTO and its create/update DTO through
 * ReverseMap, while select and table DTOs are produced only from the full DTO. The module's
 * AddMaps call finds this profile by scanning its assembly.
 */
using AutoMapper;

namespace Sylavex.ProjectManagement;

public class ProjectManagementApplicationAutoMapperProfile : Profile
{
    /// <summary>
    /// All maps are registered when AutoMapper builds its configuration, so changes here take
    /// effect only at startup.
    /// </summary>
    public ProjectManagementApplicationAutoMapperProfile()
    {
        #region 结算项目

        // ReverseMap also registers SettleProjectDto to SettleProject, so a full DTO can be mapped
        // back onto an entity; members are matched by name, and because the module turns
        // validation off, a renamed property silently stops being copied instead of failing.
        CreateMap<Sylavex.ProjectManagement.SettleProjects.SettleProject, Sylavex.ProjectManagement.SettleProjects.Dtos.SettleProjectDto>().ReverseMap();
        // Input maps onto the entity, and the reverse lets an existing entity be mapped back into
        // the create/update shape.
        CreateMap<Sylavex.ProjectManagement.SettleProjects.Dtos.CreateUpdateSettleProjectDto, Sylavex.ProjectManagement.SettleProjects.SettleProject>().ReverseMap();
        // No ReverseMap here: select and table DTOs come from the full DTO, so an entity reaches
        // them in two steps (entity to SettleProjectDto, then to the select or table type);
        // mapping an entity straight to these types has no registered map.
        CreateMap<Sylavex.ProjectManagement.SettleProjects.Dtos.SettleProjectDto, Sylavex.ProjectManagement.SettleProjects.Dtos.SettleProjectSelectDto>();
        CreateMap<Sylavex.ProjectManagement.SettleProjects.Dtos.SettleProjectDto, Sylavex.ProjectManagement.SettleProjects.Dtos.SettleProjectTableDto>();

        #endregion

        #region 项目指派

        // Same four-map pattern as the project section; when adding a DTO, register each direction
        // it needs, since a one-way CreateMap does not cover the reverse.
        CreateMap<Sylavex.ProjectManagement.SettleAssignments.SettleAssignment, Sylavex.ProjectManagement.SettleAssignments.Dtos.SettleAssignmentDto>().ReverseMap();
        CreateMap<Sylavex.ProjectManagement.SettleAssignments.Dtos.CreateUpdateSettleAssignmentDto, Sylavex.ProjectManagement.SettleAssignments.SettleAssignment>().ReverseMap();
        CreateMap<Sylavex.ProjectManagement.SettleAssignments.Dtos.SettleAssignmentDto, Sylavex.ProjectManagement.SettleAssignments.Dtos.SettleAssignmentSelectDto>();
        CreateMap<Sylavex.ProjectManagement.SettleAssignments.Dtos.SettleAssignmentDto, Sylavex.ProjectManagement.SettleAssignments.Dtos.SettleAssignmentTableDto>();

        #endregion

        #region 公司管理

        CreateMap<Sylavex.ProjectManagement.SettleCompanys.SettleCompany, Sylavex.ProjectManagement.SettleCompanys.Dtos.SettleCompanyDto>().ReverseMap();
        CreateMap<Sylavex.ProjectManagement.SettleCompanys.Dtos.CreateUpdateSettleCompanyDto, Sylavex.ProjectManagement.SettleCompanys.SettleCompany>().ReverseMap();
        CreateMap<Sylavex.ProjectManagement.SettleCompanys.Dtos.SettleCompanyDto, Sylavex.ProjectManagement.SettleCompanys.Dtos.SettleCompanySelectDto>();
        CreateMap<Sylavex.ProjectManagement.SettleCompanys.Dtos.SettleCompanyDto, Sylavex.ProjectManagement.SettleCompanys.Dtos.SettleCompanyTableDto>();

        #endregion

        #region 结算人员

        CreateMap<Sylavex.ProjectManagement.SettleStaffs.SettleStaff, Sylavex.ProjectManagement.SettleStaffs.Dtos.SettleStaffDto>().ReverseMap();
        CreateMap<Sylavex.ProjectManagement.SettleStaffs.Dtos.CreateUpdateSettleStaffDto, Sylavex.ProjectManagement.SettleStaffs.SettleStaff>().ReverseMap();
        CreateMap<Sylavex.ProjectManagement.SettleStaffs.Dtos.SettleStaffDto, Sylavex.ProjectManagement.SettleStaffs.Dtos.SettleStaffSelectDto>();
        CreateMap<Sylavex.ProjectManagement.SettleStaffs.Dtos.SettleStaffDto, Sylavex.ProjectManagement.SettleStaffs.Dtos.SettleStaffTableDto>();

        #endregion

        #region 指派人员

        CreateMap<Sylavex.ProjectManagement.SettleAssignmentStaffs.SettleAssignmentStaff, Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos.SettleAssignmentStaffDto>().ReverseMap();
        CreateMap<Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos.CreateUpdateSettleAssignmentStaffDto, Sylavex.ProjectManagement.SettleAssignmentStaffs.SettleAssignmentStaff>().ReverseMap();
        CreateMap<Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos.SettleAssignmentStaffDto, Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos.SettleAssignmentStaffSelectDto>();
        CreateMap<Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos.SettleAssignmentStaffDto, Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos.SettleAssignmentStaffTableDto>();

        #endregion

        #region 人员工作日报

        CreateMap<Sylavex.ProjectManagement.SettleStaffWorkDiarys.SettleStaffWorkDiary, Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos.SettleStaffWorkDiaryDto>().ReverseMap();
        CreateMap<Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos.CreateUpdateSettleStaffWorkDiaryDto, Sylavex.ProjectManagement.SettleStaffWorkDiarys.SettleStaffWorkDiary>().ReverseMap();
        CreateMap<Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos.SettleStaffWorkDiaryDto, Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos.SettleStaffWorkDiarySelectDto>();
        CreateMap<Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos.SettleStaffWorkDiaryDto, Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos.SettleStaffWorkDiaryTableDto>();

        #endregion

        #region 项目人员

        // Project staff gets only the two bidirectional maps, with no select or table maps
        // registered for it.
        CreateMap<Sylavex.ProjectManagement.SettleProjects.ProjectStaff, Sylavex.ProjectManagement.SettleProjects.Dtos.ProjectStaffDto>().ReverseMap();
        // Lets the create/update input fill a ProjectStaff entity and, in reverse, an entity fill
        // that input shape.
        CreateMap<Sylavex.ProjectManagement.SettleProjects.Dtos.CreateUpdateProjectStaffDto, Sylavex.ProjectManagement.SettleProjects.ProjectStaff>().ReverseMap();

        #endregion

    }
}
