/*
 * Builds Gradle resolve configurations from the scanned file paths. GenerateResolveOptions
 * repeatedly takes the shortest remaining build file path as a root, marks the build files under
 * it as ignored, and stores options for that root. GetGradleResolveConfigurationForSingleFile
 * fills those options in two steps. It checks for a wrapper next to the build file, then reads
 * module names from the settings.gradle beside it. Module names come from include lines, from
 * their continuation lines and from findProject alias lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Peldera.Infra;

namespace Peldera.SourceResolver
{
    public sealed class GradleResolveOptionsAnalyzer : IResolveOptionsAnalyzer
    {
        private const string GradleBuildFile = "build.gradle";
        private const string GradleBuildKtsFile = "build.gradle.kts";
        private const string SettingsGradleFile = "settings.gradle";
        private const string RegexModuleExtractor = @"(['""](.*)['""])";
        private const string RegexModuleAliasExtractor = @"findProject\(['""].*['""]\).name\s*=\s*['""](.*)['""]";

        public DependencyResolutionConfiguration GenerateResolveOptions(IReadOnlyCollection<string> relativeFilePaths, string baseDirectory, ScanArguments clientScanArguments)
        {
            var resolveConfiguration = new DependencyResolutionConfiguration();
            // File names are compared lower-cased, so Build.Gradle is picked up too.
            var gradleBuildFiles = relativeFilePaths
                .Where(e => 
                        Path.GetFileName(e).ToLower().Equals(GradleBuildFile) || 
                        Path.GetFileName(e).ToLower().Equals(GradleBuildKtsFile)
                    ).ToList();

            // Each pass removes at least the chosen root, so the loop ends. Example:
            // app/build.gradle, app/lib/build.gradle and web/build.gradle give root
            // app/build.gradle first, with app/lib/build.gradle ignored if IsInDirectory places
            // app/lib inside app, then root web/build.gradle.
            while (gradleBuildFiles.Any())
            {
                // The shortest path is taken as the root; ties keep list order because OrderBy is
                // stable.
                var mainBuildGradle = gradleBuildFiles.OrderBy(e => e.Length).First();
                var ignoredFiles = gradleBuildFiles
                    .Where(e => e != mainBuildGradle)
                    .Where(e => Path.GetDirectoryName(e).IsInDirectory(Path.GetDirectoryName(mainBuildGradle)))
                    .ToList();

                resolveConfiguration.IgnoreFiles.AddRange(ignoredFiles);
                var gradleResolveOptions = GetGradleResolveConfigurationForSingleFile(mainBuildGradle, relativeFilePaths, baseDirectory);

                // An existing entry for the root only gets its ResolveOptions replaced, keeping
                // its other settings.
                if (!resolveConfiguration.FileResolveConfigurations.ContainsKey(mainBuildGradle))
                {
                    resolveConfiguration.FileResolveConfigurations.Add(mainBuildGradle, new ResolvingConfiguration
                    {
                        ResolveOptions = gradleResolveOptions
                    });
                }
                else
                {
                    resolveConfiguration.FileResolveConfigurations[mainBuildGradle].ResolveOptions =
                        gradleResolveOptions;
                }

                gradleBuildFiles.Remove(mainBuildGradle);
                foreach (var f in ignoredFiles)
                {
                    gradleBuildFiles.Remove(f);
                }
            }

            return resolveConfiguration;
        }

        private GradleResolveOptions GetGradleResolveConfigurationForSingleFile(string gradleBuild, IReadOnlyCollection<string> files, string baseDirectory)
        {
            // The wrapper check looks in the build file's own directory under baseDirectory.
            var useGradleWrapper = GradleWrapperValidationUtil.IsWrapperInstalled(Path.GetDirectoryName(Path.Combine(baseDirectory, gradleBuild)));

            // Only a settings.gradle whose relative path equals the build file's directory joined
            // with that name is used; without one, no modules are listed.
            var settingsFileFullPath =
                files.FirstOrDefault(e => e == Path.Combine(Path.GetDirectoryName(gradleBuild), SettingsGradleFile));

            var modules = new List<string>();
            if (settingsFileFullPath != null)
            {
                var settingsLines = File.ReadLines(Path.Combine(baseDirectory, settingsFileFullPath)).ToArray();

                // Only lines beginning with include or findProject, with no leading whitespace,
                // are considered.
                var includeDefinitionIndexes = settingsLines.Select((line, index) => new {Line = line, Index = index}).Where(e => e.Line.StartsWith("include")).Select(e => e.Index);
                var findProjectLines = settingsLines.Where(line => line.StartsWith("findProject"));

                foreach (var i in includeDefinitionIndexes)
                {
                    var lineContinue = false;
                    var lineDelta = 0;
                    do
                    {
                        // Only the first quoted span on a line is used; it runs from the first
                        // quote to the last one, so "include ':a', ':b'" gives the names
                        // "a" and "b".
                        var lineMatch = Regex.Matches(settingsLines[i + lineDelta].Replace("\r", string.Empty), RegexModuleExtractor);
                        if (lineMatch.Any())
                        {
                            var names = lineMatch[0].Value.Trim('\'', '"')
                                .TrimStart(':')
                                .Trim(' ')
                                .Split(',')
                                .Select(e => e.Trim(" ':\"".ToCharArray()))
                                .ToList();

                            for (int j = 0; j < names.Count(); j++)
                            {
                                // A name is replaced by its alias when some findProject line
                                // names that project.
                                var settingForSingleModule =
                                    findProjectLines.FirstOrDefault(line => Regex.IsMatch(line, $@"\(['""]:?{Regex.Escape(names[j])}['""]\)"));
                                if (!string.IsNullOrEmpty(settingForSingleModule))
                                {
                                    // The alias is the quoted value after .name =, e.g.
                                    // findProject(':a').name = 'core' turns a into core; a line
                                    // that does not match keeps the original name.
                                    var nameExtractionMatch = Regex.Match(settingForSingleModule, RegexModuleAliasExtractor);

                                    if (nameExtractionMatch.Success)
                                    {
                                        names[j] = nameExtractionMatch.Groups[1].Value;
                                    }
                                }
                            }

                            modules.AddRange(names);
                        }

                        // Stop when the current line is the file's last line, so the next-line
                        // lookup below cannot index past the end.
                        if (settingsLines.Length - 1 == i + lineDelta) break;
                        // A following line continues the include when its first non-whitespace
                        // character is a quote or a comma; an empty line yields the default char
                        // and ends the include.
                        var nextLineFirstSymbol = settingsLines[i + lineDelta + 1].Replace("\r", string.Empty).TrimStart(" \r\n\t".ToCharArray()).FirstOrDefault();
                        if (!"\"',".ToCharArray().Contains(nextLineFirstSymbol))
                        {
                            lineContinue = false;
                        }
                        else
                        {
                            lineContinue = true;
                            lineDelta++;
                        }
                    } while (lineContinue);
                }
            }

            return new GradleResolveOptions(useGradleWrapper, modules);
        }
    }
}
