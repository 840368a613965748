/*
 * Checks that deletions recorded in a Flow project are sent to a loopback HTTP service as DELETE
 * requests, and only until they succeed. The project has two subjects: one is deleted, and the
 * other's image is detached. The controller's sync calls then run against the service, first with
 * a wrong bearer token and then with the right one. A refused call leaves the deleted record's id
 * in place, a successful one clears it or marks the image removed, and a repeat sync sends
 * nothing. The service updates its sets and counter under a lock, because requests are handled on
 * its listener thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Flow.Controller.Project;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.Online
{
    /// <summary>
    /// The SYDEVEX auto sync's first step: what was deleted in Flow is deleted in SYDEVEX (a stand-in
    /// of the service on this machine).
    /// </summary>
    [Collection("Schema")]
    public class SydevexSyncTests
    {
        public SydevexSyncTests()
        {
            WpfStandIns.Register();
        }

        [Fact]
        public void SubjectsAndImagesDeletedInFlowAreDeletedInSydevexOnce()
        {
            FlowProject project = SchemaBed.NewProject("Sync Day");
            Subject gone = SchemaBed.AddSubject(project, "Smith", "Anna", "100");
            gone.SydevexSubjectID = "s-1";
            Subject kept = SchemaBed.AddSubject(project, "Jones", "Ben", "200");
            kept.SydevexSubjectID = "s-2";
            // Only the file name part of the returned path is kept, and it is what DetachImage is
            // given later.
            string image = Path.GetFileName(kept.AssignImage("DSC_0001.JPG", "tester"));
            kept.ImageList.Single().SydevexSubjectImageID = "p-9";
            // Submitting here stores the service ids before the delete and detach, so the deleted
            // records carry s-1 and p-9.
            project.FlowProjectDataContext.SubmitChanges();
            project.SubjectList.DeleteSubject(gone);
            kept.DetachImage(image);
            project.FlowProjectDataContext.SubmitChanges();

            using (SydevexService service = new SydevexService("token-1"))
            {
                service.Subjects.Add("s-1");
                service.Subjects.Add("s-2");
                service.Assignments.Add("s-2/p-9");

                // With the wrong token the service answers 401, so s-1 stays on the service and
                // the deleted-subject record keeps its id for a later pass.
                SydevexController.SyncDeletedSubjects(project, "wrong", service.Root, null);
                Assert.Contains("s-1", service.Subjects);
                Assert.Equal("s-1", project.FlowProjectDataContext.DeletedSubjects.Single().SydevexSubjectID);

                SydevexController.SyncDeletedSubjects(project, "token-1", service.Root, null);
                SydevexController.SyncDeletedSubjectImagess(project, "token-1", service.Root, null);

                Assert.Equal(new[] { "s-2" }, service.Subjects.ToArray());
                Assert.Empty(service.Assignments);
                Assert.Null(project.FlowProjectDataContext.DeletedSubjects.Single().SydevexSubjectID);
                Assert.True(project.FlowProjectDataContext.DeletedSubjectImages.Single().RemovedFromSydevex);

                // Deletes counts every authorized DELETE, matched or not, so an unchanged count
                // proves the second pass sent none.
                int calls = service.Deletes;
                SydevexController.SyncDeletedSubjects(project, "token-1", service.Root, null);
                SydevexController.SyncDeletedSubjectImagess(project, "token-1", service.Root, null);
                Assert.Equal(calls, service.Deletes);
            }
        }

        /// <summary>
        /// Stands in for the SYDEVEX service on 127.0.0.1: subjects and subject-photo assignments
        /// that DELETE requests with the right bearer token remove (404 when there is no such one).
        /// </summary>
        sealed class SydevexService : LoopbackHttpService
        {
            readonly string token;
            public readonly HashSet<string> Subjects = new HashSet<string>();
            public readonly HashSet<string> Assignments = new HashSet<string>();
            public int Deletes;

            public SydevexService(string token)
            {
                this.token = token;
            }

            protected override void Handle(HttpListenerContext ctx)
            {
                HttpListenerRequest request = ctx.Request;
                // Any request that is not refused and not a matching DELETE ends as 404.
                int status = 404;
                if (request.Headers["Authorization"] != "Bearer " + token)
                    status = 401;
                else if (request.HttpMethod == "DELETE")
                {
                    lock (Subjects)
                    {
                        // Counted before matching, so a DELETE for an unknown id still adds one.
                        Deletes++;
                        string path = request.Url.AbsolutePath;
                        // A subject path removes the id after the prefix: /api/subjects/s-1
                        // removes s-1. An assignment is keyed as subject_id/photo_id from the
                        // query, for example s-2/p-9.
                        if (path.StartsWith("/api/subjects/") && Subjects.Remove(path.Substring("/api/subjects/".Length)))
                            status = 204;
                        else if (path == "/api/subject-photo-assignments" && Assignments.Remove(request.QueryString["subject_id"] + "/" + request.QueryString["photo_id"]))
                            status = 204;
                    }
                }
                ctx.Response.StatusCode = status;
            }
        }
    }
}
