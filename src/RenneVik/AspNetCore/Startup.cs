/*
 * Sets up the web host in two steps. ConfigureServices registers MVC with Newtonsoft JSON, the
 * unified result wrapper, Swagger, CORS, JWT bearer authentication with an extra token validator,
 * SignalR, rate limiting, the fallback request handler and several singletons. Configure then
 * builds the middleware pipeline in a fixed order: exception handling first, forwarded headers
 * before anything that reads scheme or host, static files before routing, and CORS, authentication
 * and authorization between UseRouting and UseEndpoints. The fallback handler comes last, so it is
 * reached only when the endpoint middleware found nothing to run. SetNewtonsoftJsonSetting is the
 * single source of JSON settings for both MVC and SignalR.
 */
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using Furion;
using Furion.SpecificationDocument;
using Furion.VirtualFileServer;
using IGeekFan.AspNetCore.Knife4jUI;
using Mapster;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Swashbuckle.AspNetCore.SwaggerGen;
using RenneVik.AspNetCore.Configuration;
using RenneVik.AspNetCore.Extensions;
using RenneVik.AspNetCore.Middlewares;
using RenneVik.Caching;
using RenneVik.Service;

namespace RenneVik.AspNetCore;

[AppStartup(int.MaxValue)]
public class Startup : AppStartup
{
    /// <summary>
    /// 配置应用程序的服务。
    /// </summary>
    /// <param name="services">服务集合。</param>
    public void ConfigureServices(IServiceCollection services)
    {
        // 注册控制器，使用 NewtonsoftJson 序列化
        services.AddControllers().AddNewtonsoftJson(SetNewtonsoftJsonOptions);

        // 注册统一返回值、规范化文档（包装响应过滤器）和跨域
        services.AddUnifyResult<ResponseProvider>();
        services.AddInject();
        services.ConfigureSwaggerGen(options => options.OperationFilter<ResponseOperationFilter>());
        services.AddCorsAccessor();

        // 注册 JWT 认证，32 位令牌通过 ICache 检索认证票据
        var jwtSettings = App.Configuration.GetSection("JWTSettings");
        // Bearer is the default scheme, so UseAuthentication tries it on every request that names
        // no scheme.
        services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
        {
            // With this flag the JWT handler validates through the SecurityTokenValidators
            // collection, which is how the added CachingSecurityToken takes part. The issuer,
            // audience and signing key below apply to that validation.
            options.UseSecurityTokenValidators = true;
            options.SecurityTokenValidators.Add(new CachingSecurityToken());
            // Values come from the JWTSettings section. A missing ValidIssuer or ValidAudience
            // leaves that property null.
            options.TokenValidationParameters = new TokenValidationParameters
            {
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtSettings["IssuerSigningKey"] ?? string.Empty)),
                ValidIssuer = jwtSettings["ValidIssuer"],
                ValidAudience = jwtSettings["ValidAudience"]
            };
        });
        // JwtHandler is registered as a singleton, so one instance serves every request and must
        // not hold per-request state.
        services.AddSingleton<IAuthorizationHandler, JwtHandler>();

        // 注册 SignalR、限流和缺省请求处理
        services.AddSignalR(SetNewtonsoftJsonSetting);
        services.AddMemoryCache();
        services.AddRateLimit();
        // Called without a callback, so DefaultRequestOptions keeps its property defaults.
        services.AddDefaultRequestHandler();

        // 注册 Xlsx 文件结果执行器、Redis 连接池和 Mapster 映射配置
        services.AddSingleton<IActionResultExecutor<XlsxFileResult>, XlsxFileResultExecutor>();
        services.AddSingleton<IConnectionPool, ConnectionPool>();
        // Mapster scans this assembly for IRegister mapping configurations and applies them to the
        // global settings once, at startup.
        TypeAdapterConfig.GlobalSettings.Scan(typeof(Startup).Assembly);
    }

    /// <summary>
    /// 配置应用程序的请求管道。
    /// </summary>
    /// <param name="app">应用程序构建器，用于配置请求管道。</param>
    /// <param name="env">Web主机环境，提供有关应用程序运行环境的信息。</param>
    public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
    {
        // 注册编码提供程序，以支持字符编码转换。
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        // 如果是开发环境，使用开发者异常页面提供详细的错误信息。
        if (env.IsDevelopment())
        {
            app.UseDeveloperExceptionPage();
        }
        else
        {
            // 在生产环境中使用自定义异常处理页面。
            app.UseExceptionHandler("/Home/Error");
            // 使用 HSTS 中间件，增强 HTTPS 的安全性。
            app.UseHsts();
        }

        // 使用转发头中间件，处理来自反向代理的请求头。
        app.UseForwardedHeaders(new ForwardedHeadersOptions
        {
            ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedHost | ForwardedHeaders.XForwardedProto
        });

        // 添加自定义中间件，用于在响应头中添加技术支持信息。
        app.Use(async (context, next) =>
        {
            // TryAdd leaves an existing header of the same name untouched. The header is set
            // before next runs, so it is in place before any later middleware starts the response.
            context.Response.Headers.TryAdd("Technical-Support", "Example Vendor Inc.");
            await next.Invoke();
        });

        #region 使用 ImageSharp 中间件
        // 配置图像处理中间件，用于处理图像请求。
        app.UseImageSharp();

        // 配置静态文件中间件，支持自定义文件内容类型提供程序。
        var fileExtensionContentTypeProvider = FS.GetFileExtensionContentTypeProvider();

        // Static files are served before routing, so a matching file is returned without reaching
        // the authentication or authorization middleware. The provider maps file extensions to
        // content types.
        app.UseStaticFiles(new StaticFileOptions
        {
            ContentTypeProvider = fileExtensionContentTypeProvider
        });

        #endregion

        // 配置统一响应状态码中间件，用于生成友好的错误响应。
        app.UseUnifyResultStatusCodes();

        // 配置本地化中间件，支持多语言功能。
        app.UseAppLocalization();

        // 启用路由中间件，用于处理路由请求。
        app.UseRouting();

        // 根据配置启用 CORS 访问支持。
        if (App.Configuration["CorsAccessorSettings:IsEnable"].ToBoolean(true))
            app.UseCorsAccessor();

        // 启用身份验证中间件，验证请求用户的身份。
        app.UseAuthentication();

        // 启用授权中间件，检查用户是否有权限访问资源。
        app.UseAuthorization();

        // 启用限流中间件
        app.UseRateLimiting();

        //--------------- 注意：认证中间件下面添加代码 -----------------

        // 配置 Knife4jUI 中间件，生成 API 文档界面。
        app.UseKnife4UI(options =>
        {
            // 获取配置中 API 文档的路由前缀，手动将“help”替换为“kapi”。
            var specificationDocumentSettings = App.GetConfig<SpecificationDocumentSettingsOptions>("SpecificationDocumentSettings", false);

            //生成路由前缀
            options.RoutePrefix = specificationDocumentSettings!.RoutePrefix.Contains("help") ? specificationDocumentSettings.RoutePrefix.Replace("help", "kapi") : "kapi";

            // 为每个文档分组添加文档端点。
            var openApiDocuments = SpecificationDocumentBuilder.GetOpenApiGroups();
            // Each OpenAPI group becomes a selectable document in the Knife4j UI.
            foreach (var description in openApiDocuments)
            {
                // The leading slash makes the path absolute; for example, a route template
                // a/b.json becomes /a/b.json.
                options.SwaggerEndpoint("/" + description.RouteTemplate, description.Title);
            }
        });


        // 应用注入（向容器注入服务）
        app.UseInject(string.Empty);

        // 注册路由后调用
        app.UseEndpoints(endpoints =>
        {
            // 注册 SignalR 集线器
            endpoints.MapHubs();

            // 配置默认控制器路由。
            endpoints.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
        });

        // 使用默认请求处理系统中的缺省处理
        app.UseDefaultRequestHandler();
    }

    /// <summary>
    /// 设置JSON序列化选项。
    /// </summary>
    /// <param name="setting"><see cref="JsonSerializerSettings"/></param>
    protected virtual void SetNewtonsoftJsonSetting(JsonSerializerSettings setting)
    {
        // Property names are written in camelCase through the custom resolver. The method is
        // virtual, so a subclass can change the settings for MVC and SignalR together.
        setting.ContractResolver = new ImageAbsoluteUrlContractResolver
        {
            NamingStrategy = new CamelCaseNamingStrategy()
        };
        // Output is compact, with no indentation.
        setting.Formatting = Newtonsoft.Json.Formatting.None;
        // No $type metadata is written or honored.
        setting.TypeNameHandling = TypeNameHandling.None;
        // Unknown JSON properties are skipped instead of raising an error.
        setting.MissingMemberHandling = MissingMemberHandling.Ignore;
        // DateTime values are converted to the server's local time zone.
        setting.DateTimeZoneHandling = DateTimeZoneHandling.Local;
        setting.StringEscapeHandling = StringEscapeHandling.EscapeNonAscii;
        setting.Converters.Add(new Newtonsoft.Json.Converters.JsonDateTimeConverter());
        setting.Converters.Add(new Newtonsoft.Json.Converters.LongConverter());
        setting.Converters.Add(new Newtonsoft.Json.Converters.BooleanConverter());
        // Handles NetTopologySuite geometry types.
        setting.Converters.Add(new NetTopologySuite.IO.Converters.GeometryConverter());
    }

    /// <summary>
    /// NewtonsoftJson 属性配置
    /// </summary>
    private void SetNewtonsoftJsonOptions(MvcNewtonsoftJsonOptions options)
    {
        // Delegates so that MVC uses exactly the settings SignalR receives.
        SetNewtonsoftJsonSetting(options.SerializerSettings);
    }
}
