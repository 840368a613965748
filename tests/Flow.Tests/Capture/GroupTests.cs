/*
 * Builds a project with four subjects whose teachers are Ruiz twice, Nguyen and a blank one. It
 * creates one group per unique teacher and assigns each subject to the group whose description
 * matches its teacher, then checks the membership read from a reloaded project. The Schema
 * collection keeps this test from running in parallel with the other tests of that collection.
 */
using System;
using System.Linq;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.Capture
{
    [Collection("Schema")]
    public class GroupTests
    {
        public GroupTests()
        {
            WpfStandIns.Register();
        }

        /// <summary>
        /// Capture's "Create Groups" by Teacher with "Assign Subjects": one group a teacher the
        /// subjects name, created and filled the way GroupPanel does it.
        /// </summary>
        [Fact]
        public void GroupsMadeFromTheTeacherFieldHoldTheirSubjectsAfterReload()
        {
            FlowProject project = SchemaBed.NewProject("Class Photos");
            // Dunn's teacher is blank. The assertion on the keys requires that no group is made
            // for a blank teacher, and the IsNullOrWhiteSpace check leaves Dunn in no group.
            foreach (var s in new[] { new[] { "Ames", "Ruiz" }, new[] { "Baker", "Ruiz" }, new[] { "Cole", "Nguyen" }, new[] { "Dunn", "" } })
            {
                Subject subject = SchemaBed.AddSubject(project, s[0], "Kid", s[0]);
                subject.SubjectData["Teacher"].Value = s[1];
                subject.Save();
            }
            project.FlowProjectDataContext.SubmitChanges();

            foreach (string teacher in project.UniqueTeachers)
            {
                Group g = new Group { GroupDesc = teacher, GroupGuid = Guid.NewGuid(), FlowProjectDataContext = project.FlowProjectDataContext };
                project.FlowProjectDataContext.Groups.InsertOnSubmit(g);
                // Each group is submitted at once because the lookup below queries the Groups
                // table, and a LINQ to SQL table query does not see inserts still pending.
                project.FlowProjectDataContext.SubmitChanges();
            }
            foreach (Subject s in project.SubjectList)
            {
                string teacher = s.SubjectData["Teacher"].Value as string;
                Group g = project.FlowProjectDataContext.Groups.FirstOrDefault(gp => gp.GroupDesc == teacher);
                if (!String.IsNullOrWhiteSpace(teacher) && g != null)
                {
                    g.FlowProjectDataContext = project.FlowProjectDataContext;
                    g.AssignSubject(s);
                }
            }
            project.FlowProjectDataContext.SubmitChanges();

            // Membership is read from the reloaded project rather than from the objects built
            // above.
            FlowProject reloaded = SchemaBed.Reload(project);
            // Each group gets the reloaded context before its Subjects are read. Names are sorted
            // so the assertions do not depend on the order the rows come back in.
            var members = reloaded.GroupList.ToDictionary(g => g.GroupDesc, g => { g.FlowProjectDataContext = reloaded.FlowProjectDataContext; return g.Subjects.Select(s => s.SubjectData["Last Name"].Value.ToString()).OrderBy(n => n).ToArray(); });

            Assert.Equal(new[] { "Nguyen", "Ruiz" }, members.Keys.OrderBy(k => k).ToArray());
            Assert.Equal(new[] { "Ames", "Baker" }, members["Ruiz"]);
            Assert.Equal(new[] { "Cole" }, members["Nguyen"]);
        }
    }
}
