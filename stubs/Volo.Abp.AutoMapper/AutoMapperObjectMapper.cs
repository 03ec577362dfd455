// Stand-in for ABP's Volo.Abp.ObjectMapping and Volo.Abp.AutoMapper (not served): IObjectMapper over
// one AutoMapper configuration built from the profiles of the assemblies named by AddMaps.
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);

        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }

    /// <summary>The object mapper registered for the module TContext.</summary>
    public interface IObjectMapper<TContext> : IObjectMapper
    {
    }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperOptions
    {
        public List<System.Reflection.Assembly> Assemblies { get; } = [];

        /// <summary>Adds the profiles of TModule's assembly. Validation is not run either way.</summary>
        public void AddMaps<TModule>(bool validate = false) => Assemblies.Add(typeof(TModule).Assembly);
    }

    public class AutoMapperObjectMapper(IMapper mapper) : IObjectMapper
    {
        /// <summary>
        /// Hands every call straight to AutoMapper; ABP's object mapper first looks for a
        /// registered IObjectMapper&lt;TSource, TDestination&gt; and uses that instead, which this
        /// stub never does.
        /// </summary>
        public TDestination Map<TSource, TDestination>(TSource source) => mapper.Map<TSource, TDestination>(source);

        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination) => mapper.Map(source, destination);
    }

    public class AutoMapperObjectMapper<TContext>(IMapper mapper) : AutoMapperObjectMapper(mapper), IObjectMapper<TContext>
    {
    }

    public class AbpAutoMapperModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton<IMapper>(sp =>
            {
                var assemblies = sp.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value.Assemblies;
                return new MapperConfiguration(c => c.AddMaps(assemblies)).CreateMapper();
            });
            context.Services.AddTransient<IObjectMapper, AutoMapperObjectMapper>();
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpAutoMapperServiceCollectionExtensions
    {
        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services)
        {
            return services.AddTransient<IObjectMapper<TContext>, Volo.Abp.AutoMapper.AutoMapperObjectMapper<TContext>>();
        }
    }
}
