using System.Drawing;
using System.Drawing.Imaging;
using CECommon;
using CECommon.Enums;
using CECommon.Structures;
using CEImport;
using CyteNix.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CyteNix.Tests
{
    /// <summary>
    /// What the batch screen tests share: a temp folder per test holding a project (its file and script assembly),
    /// blank 200 x 100 page images, and a Ready batch of one activity in the database whose object file the test writes.
    /// </summary>
    public abstract class BatchPageTests : IClassFixture<DatabaseFixture>, IDisposable
    {
        protected static readonly (ClaimGroups, string)[] AllRights = Enum.GetValues<ClaimGroups>().Distinct().Select(p => (p, "-1")).ToArray();
        protected readonly DatabaseFixture db;
        protected readonly string root = Path.Combine(Path.GetTempPath(), "cytenix" + Guid.NewGuid().ToString("N"));
        protected string objectPath;
        protected int processId;

        protected BatchPageTests(DatabaseFixture db)
        {
            this.db = db;
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Writes the project's file and script assembly and saves a Ready batch of the activity on it (its object
        /// file at <see cref="objectPath"/>); returns the project's guid.
        /// </summary>
        protected async Task<Guid> CreateBatch(string projectName, string projectFile, ActivityTypes activity)
        {
            var projectGuid = Guid.NewGuid();
            string projectDir = Directory.CreateDirectory(Path.Combine(root, "project", "Assemblies")).Parent.FullName;
            File.Copy(typeof(CEScriptObjects.ScriptBase).Assembly.Location, Path.Combine(projectDir, "Assemblies", projectGuid + ".dll"));
            File.WriteAllText(Path.Combine(projectDir, projectName + ".ocf_active"), projectFile);

            var project = new Projects { Name = projectName, Path = projectDir, ProjectGuid = projectGuid, IsActive = true };
            objectPath = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "batches", "b1")).FullName, "batch.json");
            var process = new Process
            {
                Project = project,
                Account = new Accounts { Name = "A", Project = project },
                ProcessState = ProcessStates.Ready,
                ActivityState = ActivityStates.Editable,
                ActivityType = activity,
                ExternalProcessObjectPath = objectPath,
                ProcessSteps = { new ProcessStep { ActivityName = "Import", ActivityType = ActivityTypes.Import, User = "Service_1", Note = "imported", ObjectPath = objectPath, StartProcessTime = DateTime.Now, EndProcessTime = DateTime.Now } }
            };
            using (var context = db.Factory.CreateDbContext())
            {
                context.Add(process);
                await context.SaveChangesAsync();
            }
            processId = process.Id;
            return projectGuid;
        }

        /// <summary>
        /// Gives the batch's object file its process, project, profile and session folder, writes it, and loads the
        /// projects as the program does at start.
        /// </summary>
        protected async Task WriteBatch(PageTestContext ctx, Guid projectGuid, Guid profileId, BaseDocumentProcess docProcess)
        {
            docProcess.EntityProcess = new Process { Id = processId };
            docProcess.ConfigId = projectGuid;
            docProcess.ExternalActivitySettingsId = profileId;
            docProcess.SessionWorkingFolder = root;
            Crypto.SerializeDocProcess(objectPath, docProcess);
            await ctx.Services.GetRequiredService<ProjectManager>().LoadProjectCollections();
        }

        protected string PageImage(string name)
        {
            string image = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "pages")).FullName, name + ".png");
            using (var bitmap = new Bitmap(200, 100))
            {
                bitmap.Save(image, ImageFormat.Png);
            }
            return image;
        }

        protected Process StoredProcess()
        {
            using var context = db.Factory.CreateDbContext();
            return context.Processes.Include(p => p.ProcessSteps).Single(p => p.Id == processId);
        }
    }
}
