/*
 * Builds and runs the example web host through Serve.Run with default options.
 */
using Furion;

Serve.Run(RunOptions.Default.AddConfigAndWebComponent());
