/*
 * Serialisable wrappers that turn FluentResults results into a success flag and a list of error
 * messages, plus the value for typed results.
 */
using FluentResults;

namespace Melteria.Shared.Common;

public class ResultDto
{
    public bool IsSuccess { get; set; }
    public bool IsFailed => !IsSuccess;
    public List<string> Errors { get; set; } = [];
}

public class ResultDto<T> : ResultDto
{
    public T Value { get; set; }
}

public static class ResultDtoExtensions
{
    public static ResultDto<T> ToResultDto<T>(this Result<T> result)
        => new() { IsSuccess = result.IsSuccess, Value = result.ValueOrDefault, Errors = result.Errors.Select(e => e.Message).ToList() };

    public static ResultDto ToResultDto(this Result result)
        => new() { IsSuccess = result.IsSuccess, Errors = result.Errors.Select(e => e.Message).ToList() };

    /// <summary>
    /// Wraps a plain value as a success with no errors.
    /// </summary>
    public static ResultDto<T> ToResultDto<T>(this T value) => new() { IsSuccess = true, Value = value };
}
