// Stand-in for the maker's Sylavex.ClassLibrary (not served): day bit mask helpers, the upload store
// and the free-text filter expression.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Http;

namespace Sylavex.ClassLibrary;

public static class SylavexClassLibrary
{
    public static int BitLogicOr(this int value, int other) => value | other;

    public static int BitLogicAnd(this int value, int other) => value & other;

    /// <summary>The 1-based positions of the set bits: 0b101 gives [1, 3].</summary>
    public static List<int> Bit1Get(this int value)
    {
        var positions = new List<int>();
        for (var bit = 0; bit < 32; bit++)
        {
            if ((value >> bit & 1) == 1) positions.Add(bit + 1);
        }
        return positions;
    }

    /// <summary>Saves the file under upload/{module}/{modelName}/ in the working folder; returns its path.</summary>
    public static string ExportFromUpload(string module, string modelName, IFormFile file)
    {
        var folder = Path.Combine("upload", module, modelName);
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, Path.GetFileName(file.FileName));
        using var stream = File.Create(path);
        file.CopyTo(stream);
        return path;
    }
}

public static class LambdaExpressionBuilder
{
    /// <summary>
    /// x => any of the named properties, as text, contains filter. Null values never match; the
    /// filter is captured so that EF sends it as a parameter.
    /// </summary>
    public static Expression<Func<T, bool>> GetCommonFilterExpression<T>(string[] propertyNames, string filter)
    {
        var x = Expression.Parameter(typeof(T), "x");
        Expression<Func<string>> filterValue = () => filter;
        var contains = typeof(string).GetMethod(nameof(string.Contains), [typeof(string)]);
        Expression body = Expression.Constant(false);
        foreach (var name in propertyNames)
        {
            Expression property = Expression.Property(x, name);
            Expression notNull = property.Type.IsValueType && Nullable.GetUnderlyingType(property.Type) == null
                ? null
                : Expression.NotEqual(property, Expression.Constant(null, property.Type));
            if (Nullable.GetUnderlyingType(property.Type) is { } underlying) property = Expression.Convert(property, underlying);
            if (property.Type != typeof(string)) property = Expression.Call(property, nameof(ToString), null);

            Expression match = Expression.Call(property, contains, filterValue.Body);
            body = Expression.OrElse(body, notNull == null ? match : Expression.AndAlso(notNull, match));
        }
        return Expression.Lambda<Func<T, bool>>(body, x);
    }
}
