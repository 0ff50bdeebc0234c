/*
 * Hosts the watch service: registers it as a Windows service, logs to console and the service log
 * file through Serilog, and runs Worker with the singleton core and pipe server.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using WatchLib;
using WatchService;

var builder = Host.CreateApplicationBuilder(args);

builder.Services.AddWindowsService(options => options.ServiceName = "CRWatchService");
builder.Services.AddSerilog(logger => logger
    .WriteTo.Console()
    .WriteTo.File(AppPaths.ServiceLogPath));
builder.Services.AddMemoryCache();
builder.Services.AddSingleton<RemoteControlStateService>();
builder.Services.AddSingleton<WatchServiceCore>();
builder.Services.AddSingleton<ControlPipeServer>();
builder.Services.AddHostedService<Worker>();

builder.Build().Run();
