using System.Diagnostics;
using Xunit;

namespace AspConversion.Tests;

/// <summary>
/// Starts the site as the README's start command does: the SQL Server stand-in,
/// fastcgi-mono-server4 and nginx, from the project's root; stops them at the end.
/// </summary>
public class Site : IDisposable {
	static readonly string Root = FindRoot();
	readonly List<Process> processes = new();
	readonly HttpClient http = new() { BaseAddress = new Uri("http://127.0.0.1:8080/Tools/") };

	public Site() {
		Start("dotnet", "run --project stubs/SqlServer -- src");
		Start("fastcgi-mono-server4", $"/applications=/:{Root}/src/ /socket=tcp:127.0.0.1:9000");
		Start("nginx", $"-p {Root} -c nginx.conf");
		// Ready once a lookup comes back with its city: the stand-in answers too.
		var deadline = DateTime.Now.AddMinutes(3);
		while (true) {
			try {
				if (Get("Lookup.aspx?zipcode=10001&country=US").Contains("New York")) return;
			} catch (HttpRequestException) { }
			if (DateTime.Now > deadline) throw new TimeoutException("The site did not answer");
			Thread.Sleep(1000);
		}
	}

	public string Get(string path) => http.GetStringAsync(path).Result;

	void Start(string program, string arguments) {
		processes.Add(Process.Start(new ProcessStartInfo(program, arguments) { WorkingDirectory = Root })!);
	}

	static string FindRoot() {
		var dir = new DirectoryInfo(AppContext.BaseDirectory);
		while (!File.Exists(Path.Combine(dir.FullName, "nginx.conf"))) dir = dir.Parent!;
		return dir.FullName;
	}

	public void Dispose() {
		foreach (var process in processes) process.Kill(true);
	}
}

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site> { }
