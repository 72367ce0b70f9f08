/*
 * Checks that ProjectManager.LoadProjectCollections reads each project's configuration file from
 * its Path into the static LoadedProjectsCollection, marks a project with no file as not loaded
 * with a note, and that GetAllProjectsByUserAsync then offers only the loaded one. Both projects
 * share one temp folder, and only Valid.ocf_active is written, so Missing has no file.
 */
using CECommon.Structures;
using CyteNix.Data;
using CyteNix.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyteNix.Tests
{
    public class ProjectManagerTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public ProjectManagerTests(DatabaseFixture db)
        {
            this.db = db;
        }

        [Fact]
        public async Task ProjectFileIsLoadedAndAMissingOneIsMarkedNotLoaded()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var accountGuid = Guid.NewGuid();
            var workflowGuid = Guid.NewGuid();
            var valid = new Projects { Name = "Valid", Path = folder, ProjectGuid = Guid.NewGuid(), IsActive = true };
            valid.Accounts.Add(new Accounts { Name = "Mail", AccountGuid = accountGuid, IsActive = true });
            valid.Workflows.Add(new Workflows { Name = "Flow", ObjectGuid = workflowGuid, IsActive = true });
            var missing = new Projects { Name = "Missing", Path = folder, ProjectGuid = Guid.NewGuid(), IsActive = true };
            missing.Accounts.Add(new Accounts { Name = "Scan", AccountGuid = Guid.NewGuid(), IsActive = true });
            using (var context = db.Factory.CreateDbContext())
            {
                context.Projects.AddRange(valid, missing);
                await context.SaveChangesAsync();
            }
            // The file's Version attribute is set to the ProjectManager assembly's version.
            var version = typeof(ProjectManager).Assembly.GetName().Version;
            // The Workflow and AccountSetting Ids are the guids stored on Valid, so the settings
            // attach to that project's workflow and account; R1 is the default read back below.
            File.WriteAllText(Path.Combine(folder, "Valid.ocf_active"), $"""
                <Configuration Version="{version}">
                  <Profiles><Workflow Id="{workflowGuid}" Name="Flow" /></Profiles>
                  <AccountSettings>
                    <AccountSetting Id="{accountGuid}" Name="Mail"><ApiImportField Name="Reference" DefaultValue="R1" /></AccountSetting>
                  </AccountSettings>
                </Configuration>
                """);
            // An empty configuration, so only the database and the project folders drive loading.
            var manager = new ProjectManager(db.Factory, NullLogger<ProjectManager>.Instance, new ConfigurationBuilder().Build());

            Assert.True(await manager.LoadProjectCollections());

            // LoadedProjects is static, so the project is picked by its own ProjectGuid with
            // Single.
            var loaded = LoadedProjectsCollection.LoadedProjects.Single(p => p.ProjectGuid == valid.ProjectGuid);
            Assert.True(loaded.IsLoaded);
            Assert.Equal("R1", loaded.AccountList.Single(p => p.AccountId == accountGuid).ApiImportFields.Single(p => p.Name == "Reference").DefaultValue);
            var notLoaded = LoadedProjectsCollection.LoadedProjects.Single(p => p.ProjectGuid == missing.ProjectGuid);
            Assert.False(notLoaded.IsLoaded);
            // A project with no file is still listed, with a non-empty note saying why.
            Assert.NotEmpty(notLoaded.LoadedNote);
            // Only the project whose account and workflow settings were loaded is offered.
            var cg = new ClaimsGroup { AllowedProjects = [-1], AllowedAccounts = [-1], AllowedWorkflows = [-1] };
            Assert.Equal(["Valid"], (await manager.GetAllProjectsByUserAsync(cg)).Select(p => p.Name));
        }
    }
}
