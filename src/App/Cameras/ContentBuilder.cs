using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Build.Construction;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;

namespace App.Cameras
{
    /// <summary>
    /// Builds content files into .xnb files with MSBuild, in process, through the content pipeline's
    /// targets; the project's own processors are found in this assembly.
    /// </summary>
    public sealed class ContentBuilder
    {
        private const string PipelineTargets = "Microsoft.Xna.ContentPipeline.targets";

        private readonly string _buildDirectory;
        private readonly ProjectRootElement _project;
        private readonly ErrorLogger _errorLogger = new ErrorLogger();

        public ContentBuilder()
        {
            _buildDirectory = Path.Combine(Path.Combine(Path.GetTempPath(), "ContentBuilder"), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_buildDirectory);

            // The pipeline's targets lie beside the XNA assembly, in the program's folder.
            _project = ProjectRootElement.Create(Path.Combine(_buildDirectory, "content.contentproj"));
            _project.AddImport(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PipelineTargets));
            _project.AddProperty("OutputPath", BinariesDir + Path.DirectorySeparatorChar);
            _project.AddItem("Reference", typeof(ContentBuilder).Assembly.Location);
        }

        /// <summary>
        /// The folder that receives the built .xnb files
        /// </summary>
        public string BinariesDir
        {
            get { return Path.Combine(_buildDirectory, "bin"); }
        }

        /// <summary>
        /// Removes every file added to the build
        /// </summary>
        public void Clear()
        {
            foreach (ProjectItemElement item in _project.Items.Where(i => i.ItemType == "Compile").ToList())
                item.Parent.RemoveChild(item);
        }

        /// <summary>
        /// Adds a file to build into name.xnb, with the importer and processor given by name
        /// (null for the defaults)
        /// </summary>
        public void Add(string filename, string name, string importer, string processor)
        {
            Dictionary<string, string> metadata = new Dictionary<string, string> { { "Name", name } };
            if (!string.IsNullOrEmpty(importer))
                metadata.Add("Importer", importer);
            if (!string.IsNullOrEmpty(processor))
                metadata.Add("Processor", processor);
            _project.AddItem("Compile", Path.GetFullPath(filename), metadata);
        }

        /// <summary>
        /// Builds the added files
        /// </summary>
        /// <returns>the build's errors, or null on success</returns>
        public string Build()
        {
            _errorLogger.Errors.Clear();

            BuildParameters parameters = new BuildParameters();
            parameters.Loggers = new ILogger[] { _errorLogger };
            BuildRequestData request = new BuildRequestData(new ProjectInstance(_project), new[] { "Build" });
            BuildResult result = BuildManager.DefaultBuildManager.Build(parameters, request);

            if (result.OverallResult == BuildResultCode.Success)
                return null;
            if (_errorLogger.Errors.Count == 0)
                return "The content build failed.";
            return string.Join(Environment.NewLine, _errorLogger.Errors.ToArray());
        }
    }
}
