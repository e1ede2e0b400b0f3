// Stand-in for the host platform's start-up.
await (await MelnoLia.AMS.Host.StandInHost.BuildAsync(args)).RunAsync();
