using Microsoft.AspNetCore.Http.Headers;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

namespace Microsoft.AspNetCore.Mvc.Infrastructure;

/// <summary>
/// A C# class that provides functionality for working with Excel files.
/// </summary>
/// <remarks>
/// Creates a new <see cref="XlsxFileResultExecutor"/>.
/// </remarks>
public partial class XlsxFileResultExecutor(ILoggerFactory loggerFactory) : FileResultExecutorBase(CreateLogger<XlsxFileResultExecutor>(loggerFactory)), IActionResultExecutor<XlsxFileResult>
{
    /// <summary>
    /// Executes the <see cref="XlsxFileResult"/> and asynchronously returns a task representing the execution.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="result">The result to execute.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public virtual async Task ExecuteAsync(ActionContext context, XlsxFileResult result)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(result);

        await using (result.FileStream)
        {
            Log.ExecutingFileResult(Logger, result);
            long? fileLength = null;
            if (result.FileStream.CanSeek)
            {
                fileLength = result.FileStream.Length;
            }

            var (range, rangeLength, serveBody) = SetHeadersAndLog(
                context,
                result,
                fileLength,
                result.EnableRangeProcessing,
                result.LastModified,
                result.EntityTag);
            if (!serveBody)
            {
                return;
            }

            await WriteFileAsync(context, result, range, rangeLength);
        }
    }

    /// <summary>
    /// Writes the file content of the <see cref="XlsxFileResult"/> to the response body.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="result">The result to write.</param>
    /// <param name="range">The requested byte range, if any.</param>
    /// <param name="rangeLength">The length of the requested range.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    protected virtual Task WriteFileAsync(ActionContext context, XlsxFileResult result, RangeItemHeaderValue? range, long rangeLength)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(result);

        if (range is not null && rangeLength == 0)
        {
            return Task.CompletedTask;
        }

        if (range is not null)
        {
            Log.WritingRangeToBody(Logger);
        }

        return WriteFileAsync(context.HttpContext, result.FileStream, range, rangeLength);
    }

    private static partial class Log
    {
        public static void ExecutingFileResult(ILogger logger, FileResult fileResult)
        {
            if (logger.IsEnabled(LogLevel.Information))
            {
                var fileResultType = fileResult.GetType().Name;
                ExecutingFileResultWithNoFileName(
                    logger,
                    fileResultType,
                    fileResult.FileDownloadName);
            }
        }

        [LoggerMessage(1, LogLevel.Information, "Executing {FileResultType}, sending file with download name '{FileDownloadName}' ...", EventName = "ExecutingFileResultWithNoFileName", SkipEnabledCheck = true)]
        private static partial void ExecutingFileResultWithNoFileName(
            ILogger logger,
            string fileResultType,
            string fileDownloadName);

        [LoggerMessage(17, LogLevel.Debug, "Writing the requested range of bytes to the body...", EventName = "WritingRangeToBody")]
        public static partial void WritingRangeToBody(ILogger logger);
    }
}
