// Stand-in for Visual Studio 2022's IDE part: solution loading. Instead of parsing a .sln and its project files,
// the solution is built from a folder: one *.sln, and one sub-folder per project holding exactly one *proj file;
// everything else under a project folder is its content.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VisualStudioStandIn
{
    internal static class SolutionFolder
    {
        // Reads the folder; throws InvalidOperationException when it breaks the convention.
        public static void Load(StandInIde ide, string folder, out string slnPath, out List<Project> projects)
        {
            string dir = Paths.Full(folder);
            if (!Directory.Exists(dir))
            {
                throw new InvalidOperationException("no such folder: " + dir);
            }
            string[] slns = Directory.GetFiles(dir, "*.sln");
            if (slns.Length != 1)
            {
                throw new InvalidOperationException(dir + " must hold exactly one .sln file (it holds " + slns.Length + ")");
            }
            slnPath = Paths.Full(slns[0]);
            projects = new List<Project>();
            foreach (string sub in Sorted(Directory.GetDirectories(dir)))
            {
                string[] projFiles = Directory.GetFiles(sub).Where(f => Path.GetExtension(f).EndsWith("proj", StringComparison.OrdinalIgnoreCase)).ToArray();
                if (projFiles.Length == 1 && !Path.GetFileName(sub).StartsWith("."))
                {
                    projects.Add(new Project(ide, dir, Paths.Full(projFiles[0])));
                }
            }
        }

        // Sub-folders first, then files, each in ordinal name order; names starting with '.' are skipped.
        public static void LoadItems(Project project, Item parent, string dir)
        {
            foreach (string sub in Sorted(Directory.GetDirectories(dir)))
            {
                Item folder = project.NewItem(parent, Path.GetFileName(sub), true);
                LoadItems(project, folder, sub);
            }
            foreach (string file in Sorted(Directory.GetFiles(dir)))
            {
                if (parent.Id == Project.Root && Paths.Same(file, project.FilePath))
                {
                    continue;
                }
                project.NewItem(parent, Path.GetFileName(file), false);
            }
        }

        private static IEnumerable<string> Sorted(string[] paths)
        {
            return paths.Where(p => !Path.GetFileName(p).StartsWith(".")).OrderBy(p => Path.GetFileName(p), StringComparer.Ordinal);
        }
    }
}
