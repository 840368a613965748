// Stands in for Flow.GreenScreen.exe, the outside render program that SubjectImage.RenderGsToFile
// starts when the setting RENDER_GS_EXTERNAL is on: it gets the serialized GreenScreenCacheData on
// standard input, and an empty standard output means it rendered the composite. A renderer is not
// rebuilt here: the stand-in reads the job and answers that it did not render, upon which the
// program renders the composite itself (DRAROTIXRenderer.RenderToFile).
using System;

namespace GreenScreenRenderHost
{
    static class Program
    {
        static int Main()
        {
            string job = Console.In.ReadToEnd();
            Console.Out.WriteLine("Flow.GreenScreen stand-in: not rendered (" + job.Length + " characters of job read)");
            return 0;
        }
    }
}
