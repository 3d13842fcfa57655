/*
 * Rewrites each operation's documented responses so the only entry is a 200 JSON body typed as the
 * Response envelope. Apply clears the existing responses and asks CreateResponseSchema for a
 * schema. That method unwraps Task<T>, sends bool, void, Task, ActionResult and IActionResult to
 * the plain Response schema, and passes everything else to GenerateWrappedSchema.
 * GenerateWrappedSchema picks Response<ValueResult<T>> for simple types, Response<ListResult<E>>
 * for collections whose element type GetEnumerableElementType finds, and Response<T> otherwise.
 * Any exception falls back to the plain Response schema.
 */
using Furion.UnifyResult;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OpenApi;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using RenneVik.Response;

namespace Swashbuckle.AspNetCore.SwaggerGen;

/// <summary>
/// 统一响应过滤器，用于自动将返回类型包装为统一响应格式
/// </summary>
[UnifyModel(typeof(Response<>))]
public class ResponseOperationFilter : IOperationFilter
{
    /// <summary>
    /// 任务类型
    /// </summary>
    private static readonly Type TaskType = typeof(Task);

    /// <summary>
    /// 泛型任务类型
    /// </summary>
    private static readonly Type GenericTaskType = typeof(Task<>);

    /// <summary>
    /// Action结果类型
    /// </summary>
    private static readonly Type ActionResultType = typeof(ActionResult);

    /// <summary>
    /// 泛型Action结果类型
    /// </summary>
    private static readonly Type GenericActionResultType = typeof(ActionResult<>);

    /// <summary>
    /// 可枚举接口类型
    /// </summary>
    private static readonly Type IEnumerableType = typeof(IEnumerable);

    /// <summary>
    /// 泛型可枚举接口类型
    /// </summary>
    private static readonly Type GenericIEnumerableType = typeof(IEnumerable<>);

    /// <summary>
    /// 应用操作过滤器到OpenAPI操作
    /// </summary>
    /// <param name="operation">OpenAPI操作</param>
    /// <param name="context">操作过滤器上下文</param>
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // Anything thrown while building the schema, whether by the schema generator or by
        // MakeGenericType, is caught here so that one operation cannot stop the whole document
        // from being generated.
        try
        {
            // 确保响应字典存在
            operation.Responses ??= new OpenApiResponses();

            // 删除所有其他响应码
            operation.Responses.Clear();

            // 获取响应包装类型
            var wrapperType = typeof(Response<>);
            // The open generic definitions are passed down and are only closed with
            // MakeGenericType once the data type is known.
            var valueType = typeof(ValueResult<>);
            var listType = typeof(ListResult<>);

            // 创建包装后的响应模式
            var wrappedSchema = CreateResponseSchema(context, wrapperType, valueType, listType);

            // 如果需要包装响应，则设置包装类型
            if (wrappedSchema != null)
            {
                // 添加 200 OK 响应
                operation.Responses["200"] = new OpenApiResponse
                {
                    Description = "请求成功",
                    Content = new Dictionary<string, OpenApiMediaType>
                    {
                        ["application/json"] = new OpenApiMediaType
                        {
                            Schema = wrappedSchema
                        }
                    }
                };
            }
        }
        catch (Exception ex)
        {
            // 打印错误详情到控制台，方便调试
            Console.WriteLine($"Error in ResponseOperationFilter: {ex.Message}");
            // Only the failing controller and method are logged; the fallback below then replaces
            // any 200 entry with the non-generic Response schema.
            Console.WriteLine($"Method: {context.MethodInfo.DeclaringType?.FullName}.{context.MethodInfo.Name}");

            // 失败时回退到默认行为，但尝试生成简单的 Response 模型
            operation.Responses["200"] = new OpenApiResponse
            {
                Description = "请求成功",
                Content = new Dictionary<string, OpenApiMediaType>
                {
                    ["application/json"] = new OpenApiMediaType
                    {
                        Schema = context.SchemaGenerator.GenerateSchema(typeof(Response), context.SchemaRepository)
                    }
                }
            };
        }
    }

    /// <summary>
    /// 创建响应模式
    /// </summary>
    /// <param name="context">操作过滤器上下文</param>
    /// <param name="responseType">响应类型</param>
    /// <param name="valueType">值类型</param>
    /// <param name="listType">列表类型</param>
    /// <returns>响应模式</returns>
    private IOpenApiSchema? CreateResponseSchema(OperationFilterContext context, Type responseType, Type valueType, Type listType)
    {
        // 获取原始返回类型
        Type originalReturnType = context.MethodInfo.ReturnType;

        // 解包 Task<T>
        if (originalReturnType.IsGenericType && originalReturnType.GetGenericTypeDefinition() == GenericTaskType)
        {
            var genericArgs = originalReturnType.GetGenericArguments();
            if (genericArgs.Length > 0)
            {
                // Only one unwrap happens here, so Task<ActionResult<T>> becomes ActionResult<T>
                // and is unwrapped again below.
                originalReturnType = genericArgs[0];
            }
            else
            {
                // 泛型参数为空（不应该发生）
                return context.SchemaGenerator.GenerateSchema(typeof(Response), context.SchemaRepository);
            }
        }

        // 处理 bool 返回类型
        if (originalReturnType == typeof(bool))
        {
            // This check comes after the Task unwrap, so bool and Task<bool> both get the envelope
            // with no data; ActionResult<bool> is not caught here because its unwrap comes later.
            return context.SchemaGenerator.GenerateSchema(typeof(Response), context.SchemaRepository);
        }

        // 解包 ActionResult<T>
        if (originalReturnType.IsGenericType &&
            originalReturnType.GetGenericTypeDefinition() == GenericActionResultType)
        {
            var genericArgs = originalReturnType.GetGenericArguments();
            if (genericArgs.Length == 0)
            {
                // 泛型参数为空时按无返回值处理，避免整个 OpenAPI 文档生成失败
                return context.SchemaGenerator.GenerateSchema(typeof(Response), context.SchemaRepository);
            }
            var innerType = genericArgs[0];
            // For ActionResult<T> only T is described; for example, Task<ActionResult<int>>
            // unwraps twice to int before it is wrapped.
            return GenerateWrappedSchema(context, responseType, valueType, listType, innerType);
        }

        // 处理 void 返回类型
        if (originalReturnType == typeof(void) ||
            originalReturnType == TaskType ||
            originalReturnType == ActionResultType ||
            originalReturnType == typeof(IActionResult))
        {
            // Non-generic results carry no data type to describe, so, for example,
            // Task<IActionResult>, after the unwrap above, is documented as the plain envelope.
            return context.SchemaGenerator.GenerateSchema(typeof(Response), context.SchemaRepository);
        }

        // 处理其他返回类型
        return GenerateWrappedSchema(context, responseType, valueType, listType, originalReturnType);
    }

    /// <summary>
    /// 生成包装后的结果
    /// </summary>
    /// <param name="context">操作过滤器上下文</param>
    /// <param name="responseType">响应包装类型</param>
    /// <param name="valueType">值结果类型</param>
    /// <param name="listType">列表结果类型</param>
    /// <param name="dataType">数据类型</param>
    /// <returns>包装后的结果模式</returns>
    private IOpenApiSchema? GenerateWrappedSchema(OperationFilterContext context, Type responseType, Type valueType, Type listType, Type? dataType)
    {
        // 如果数据类型为空，返回默认响应
        if (dataType == null)
        {
            return context.SchemaGenerator.GenerateSchema(typeof(Response), context.SchemaRepository);
        }

        // 简单类型处理：string, int, bool, DateTime, decimal 等，以及基础类型
        if (dataType.IsSimpleType())
        {
            // 创建 Response<ValueResult<T>> 类型
            var valueResultType = valueType.MakeGenericType(dataType);
            var wrappedType = responseType.MakeGenericType(valueResultType);
            // Simple types are checked before collections, so a type that IsSimpleType accepts is
            // wrapped as a single value even if it is also enumerable.
            return context.SchemaGenerator.GenerateSchema(wrappedType, context.SchemaRepository);
        }
        else
        {
            // 检查是否为列表/集合类型
            Type? elementType = GetEnumerableElementType(dataType);
            // A found element type means a collection; for example, a List<OrderDto> that reaches
            // here yields OrderDto and is documented as Response<ListResult<OrderDto>>.
            if (elementType != null)
            {
                // 创建 Response<ListResult<T>> 类型
                var listResultType = listType.MakeGenericType(elementType);
                var wrappedType = responseType.MakeGenericType(listResultType);
                return context.SchemaGenerator.GenerateSchema(wrappedType, context.SchemaRepository);
            }
            else
            {
                // 创建 Response<T> 类型
                var wrappedType = responseType.MakeGenericType(dataType);
                // Any remaining type becomes the envelope's own type argument, Response<T>.
                return context.SchemaGenerator.GenerateSchema(wrappedType, context.SchemaRepository);
            }
        }
    }

    /// <summary>
    /// 获取IEnumerable的泛型类型
    /// </summary>
    /// <param name="type">需要检查的类型</param>
    /// <returns>泛型类型，如果不是集合类型则返回null</returns>
    private Type? GetEnumerableElementType(Type type)
    {
        if (type == null) return null;

        // 1. 数组类型
        if (type.IsArray)
        {
            // Arrays report their element directly; for example, string[] gives string.
            return type.GetElementType();
        }

        // 2. 直接就是 IEnumerable<T> 类型
        if (type.IsGenericType && typeof(IEnumerable<>).IsAssignableFrom(type.GetGenericTypeDefinition()))
        {
            // This matches a type declared as IEnumerable<T> itself; an interface's GetInterfaces
            // list does not contain that interface, so step 3 would not find it.
            var args = type.GetGenericArguments();
            if (args.Length == 1) return args[0];
        }

        // 3. 实现了 IEnumerable<T> 接口的类型 (如 List<T>, HashSet<T>)
        foreach (var iface in type.GetInterfaces())
        {
            // The first IEnumerable<T> interface found wins; for a dictionary that is the
            // key/value pair type, so it is documented as a list of pairs.
            if (iface.IsGenericType && iface.GetGenericTypeDefinition() == GenericIEnumerableType)
            {
                var args = iface.GetGenericArguments();
                if (args.Length == 1)
                {
                    return args[0];
                }
            }
        }

        // 4. 非泛型的 IEnumerable，视为 object
        if (IEnumerableType.IsAssignableFrom(type))
        {
            // Non-generic collections such as ArrayList give object, so they are documented as
            // Response<ListResult<object>>.
            return typeof(object);
        }

        // Null means the type is not a collection, which sends the caller to the plain Response<T>
        // branch.
        return null;
    }
}
