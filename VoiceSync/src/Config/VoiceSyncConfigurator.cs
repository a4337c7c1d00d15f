/*
 * Builds one dependency-injection container from the command-line options and keeps it in a static
 * property that GetService reads from. ConfigureVoiceSync must run first: it initializes logging,
 * registers the services together with a config loaded from disk, builds the provider, then routes
 * WhisperSharp's logger through the same logger factory. Until then, or for any type that is not
 * registered, GetService throws.
 */
using VoiceSync.Interface;
using VoiceSync.Logging;
using System.IO;
using VoiceSync.Audio;
using VoiceSync.Connection;
using VoiceSync.Matching;
using VoiceSync.PortAudioImpl;
using VoiceSync.StateMachine;
using VoiceSync.Transcriber;
using WhisperSharp.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Serilog;

namespace VoiceSync.Config;

public static class VoiceSyncConfigurator
{
    private static ServiceProvider? ServiceProvider { get; set; }
    
    private static void AddVoiceSyncLogging(this IServiceCollection services, bool verbose)
    {
        VoiceSyncLogging.InitLogger(verbose);
        services.AddLogging(configure => configure.AddSerilog());
    }
    
    private static void AddVoiceSyncServices(this IServiceCollection services, VoiceSyncOptions options)
    {
        // The config instance is built right here, so the file is read and rewritten during
        // ConfigureVoiceSync rather than on first use.
        services.AddSingleton<VoiceSyncConfig>(LoadVoiceSyncConfig(options));
        services.AddTransient<IBenchmark, Benchmark>();
        services.AddTransient<IModelDownload, VoiceSyncUtils>();
        // Scoped services requested through GetService come from the root provider, so each one
        // resolves to a single shared instance.
        services.AddScoped<ICameraHubConnection, CameraHubConnection>();
        services.AddScoped<ICameraHubBroker, CameraHubBroker>();
        services.AddScoped<IAudioInterface, AudioInterface>();
        services.AddTransient<ITranscriber, VoiceSyncTranscriber>();
        services.AddTransient<IAudioInputService, PortAudioService>();
        services.AddTransient<IMatcher, VoiceSyncMatching>();
        services.AddTransient<IVoiceSyncStateMachine, VoiceSyncStateMachine>();
        services.AddTransient<IVoiceSync, VoiceSync>();
    }
    
    private static VoiceSyncConfig LoadVoiceSyncConfig(VoiceSyncOptions options)
    {
        var configPath = Path.Combine(VoiceSyncConfig.VoiceSyncDirectory, "VoiceSync.conf");
        
        var directory = new DirectoryInfo(VoiceSyncConfig.VoiceSyncDirectory);
        if (!directory.Exists)
        {
            directory.Create();
        }
        
        if (!File.Exists(configPath))
        {
            // Disposing releases the handle that File.Create opens, so the read below can open the
            // file.
            File.Create(configPath).Dispose();
        }
        
        var raw = File.ReadAllText(configPath);
        
        // An empty or whitespace-only file, such as one just created above, yields default
        // settings without calling the deserializer.
        var result = string.IsNullOrWhiteSpace(raw)
            ? new VoiceSyncConfig()
            : JsonConvert.DeserializeObject<VoiceSyncConfig>(raw)!;
        
        result.ApplyOptions(options);
        
        // Writing the result back means the file holds the settings as they stand after the
        // options have been applied.
        File.WriteAllText(configPath, JsonConvert.SerializeObject(result, Formatting.Indented));
        return result;
    }
    
    private static void ConfigureWhisperSharpLogging(this ServiceProvider serviceProvider)
    {
        var loggerFactory = serviceProvider.GetService<ILoggerFactory>();
        
        // If no ILoggerFactory can be resolved, WhisperSharp falls back to a no-op logger.
        WhisperLogging.Instance.Logger = loggerFactory?.CreateLogger<WhisperLogging>() 
                                         ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<WhisperLogging>.Instance;
    }
    
    public static void ConfigureVoiceSync(VoiceSyncOptions options)
    {
        IServiceCollection services = new ServiceCollection();
        services.AddVoiceSyncLogging(options.Verbose);
        services.AddVoiceSyncServices(options);
        
        ServiceProvider = services.BuildServiceProvider();
        
        ServiceProvider.ConfigureWhisperSharpLogging();
        
        VoiceSyncLogging.LogVoiceSyncSummary();
    }

    public static T GetService<T>() where T : class
    {
        return ServiceProvider?.GetService<T>() ?? throw new InvalidOperationException("Service has not been configured");
    }
}
