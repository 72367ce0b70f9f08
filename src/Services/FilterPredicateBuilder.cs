using System.Linq;
using System.Linq.Expressions;
using CyteNix.Pages;

namespace CyteNix.Services;

/// <summary>
/// Helpers for combining EF Core filter predicates with AND/OR semantics.
/// </summary>
internal static class FilterPredicateBuilder
{
	/// <summary>
	/// Combines two predicates using OrElse and normalizes the second lambda 
	/// parameter to match the first. Required for correct EF Core translation.
	/// </summary>
	public static Expression<Func<T, bool>> OrElse<T>(
		Expression<Func<T, bool>> left,
		Expression<Func<T, bool>> right)
	{
		// Expression trees identify parameters by reference, so the right body is rewritten to use
		// the left lambda's parameter before the two are joined.
		var parameter = left.Parameters[0];
		var body = new ParameterReplacer(right.Parameters[0], parameter).Visit(right.Body);
		return Expression.Lambda<Func<T, bool>>(Expression.OrElse(left.Body, body), parameter);
	}

	/// <summary>
	/// Builds a string filter predicate from a Telerik filter operator.
	/// The "null" value is a sentinel meaning IS NULL or equals empty string.
	/// </summary>
	public static Expression<Func<T, bool>> StringCondition<T>(
		Expression<Func<T, string>> selector,
		FilterCondition.Conditions condition,
		string value)
	{
		var parameter = selector.Parameters[0];
		var property = selector.Body;
		var notEqualNull = Expression.NotEqual(property, Expression.Constant(null, typeof(string)));

		// The literal "null", in any case, matches null or empty columns; with NotEqual it is
		// negated, and every other operator treats it as equality.
		if (value?.Equals("null", StringComparison.OrdinalIgnoreCase) == true)
		{
			Expression nullCheck = Expression.OrElse(
				Expression.Equal(property, Expression.Constant(null, typeof(string))),
				Expression.Equal(property, Expression.Constant(string.Empty, typeof(string))));
			if (condition == FilterCondition.Conditions.NotEqual)
			{
				nullCheck = Expression.Not(nullCheck);
			}
			return Expression.Lambda<Func<T, bool>>(nullCheck, parameter);
		}

		Expression coreCondition;

		// Both sides are lower-cased for a case-insensitive match; the null check comes first in
		// the AndAlso so ToLower is never reached on a null column when evaluated in memory.
		var lower = Expression.Call(property, nameof(string.ToLower), Type.EmptyTypes);
		// Only EndsWith and StartsWith are mapped; every other operator, including Equal, becomes
		// Contains.
		var methodDefine = condition == FilterCondition.Conditions.EndsWith ? nameof(string.EndsWith) :
				condition == FilterCondition.Conditions.StartsWith ? nameof(string.StartsWith) : nameof(string.Contains);
		var childCall = Expression.Call(lower, methodDefine, Type.EmptyTypes,
			Expression.Constant(value?.ToLower() ?? "")
		);
		coreCondition = Expression.AndAlso(notEqualNull, childCall);

		// NotEqual negates the whole condition, so null columns are included in its result.
		if (condition == FilterCondition.Conditions.NotEqual)
		{
			coreCondition = Expression.Not(coreCondition);
		}
		return Expression.Lambda<Func<T, bool>>(coreCondition, parameter);
	}

	/// <summary>
	/// Builds a nullable-DateTime filter predicate from a Telerik filter operator.
	/// Date-only values (midnight) are treated as inclusive by adding one day.
	/// </summary>
	public static Expression<Func<T, bool>> DateCondition<T>(
		Expression<Func<T, DateTime?>> selector,
		FilterCondition.Conditions condition,
		DateTime value)
	{
		var parameter = selector.Parameters[0];
		var property = selector.Body;

		Expression expression;

		// Only GreaterOrEqual is a lower bound; every other operator is treated as an upper bound.
		if (condition == FilterCondition.Conditions.GreaterOrEqual)
		{
			expression = Expression.GreaterThanOrEqual(property, Expression.Constant(value, typeof(DateTime?)));
		}
		else
		{
			// A midnight value covers that whole day, e.g. 2024-03-05 00:00 becomes "less than
			// 2024-03-06 00:00"; any other time is an inclusive bound at that instant.
			expression = value.TimeOfDay == TimeSpan.Zero
				? Expression.LessThan(property, Expression.Constant(value.AddDays(1), typeof(DateTime?)))
				: Expression.LessThanOrEqual(property, Expression.Constant(value, typeof(DateTime?)));
		}

		return Expression.Lambda<Func<T, bool>>(expression, parameter);
	}

	/// <summary>
	/// Visits an expression tree and replaces all references to one ParameterExpression with another.
	/// Necessary because lambda parameter identity matters in expression trees -- two lambdas with
	/// the same parameter name are NOT automatically equivalent.
	/// </summary>
	private sealed class ParameterReplacer(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
	{
		protected override Expression VisitParameter(ParameterExpression node)
		{
			return node == from ? to : base.VisitParameter(node);
		}
	}
}
