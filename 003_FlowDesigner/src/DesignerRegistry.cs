/*
 * Maps the designer's services to their concrete types in a StructureMap registry, so the
 * container builds them on request. The aligner, the layout subject service and the subjects
 * preview service are cached as singletons and shared by everyone who resolves them. The other
 * registrations carry no CacheBy, so they get StructureMap's default per-request scope.
 */
using Flow.Designer.Lib.Service;
using Flow.Designer.Lib.SurfaceUi;
using Flow.Designer.Model.Settings;
using Flow.Lib.UnitOfWork;
using StructureMap.Attributes;
using StructureMap.Configuration.DSL;

namespace Flow.Designer
{
    public class DesignerRegistry : Registry
    {
        public DesignerRegistry()
        {
            ForRequestedType<LayoutItemAligner>()
                .TheDefaultIsConcreteType<LayoutItemAligner>()
                .CacheBy(InstanceScope.Singleton);

            ForRequestedType<ILayoutSubjectService>()
                .TheDefaultIsConcreteType<LayoutSubjectService>()
                .CacheBy(InstanceScope.Singleton);

            ForRequestedType<FrameworkElementRenderService>()
                .TheDefaultIsConcreteType<FrameworkElementRenderService>();

            ForRequestedType<IPrintSettingsRepository>()
                .TheDefaultIsConcreteType<PrintSettingsRepository>();

            ForRequestedType<LayoutCanvasAdapter>()
                .TheDefaultIsConcreteType<LayoutCanvasAdapter>();

            ForRequestedType<LayoutRenderService>()
                .TheDefaultIsConcreteType<LayoutRenderService>();

            // One preview service holds the project and the preview record the designer draws with.
            ForRequestedType<ILayoutSubjectsPreviewService>()
                .TheDefaultIsConcreteType<LayoutSubjectsPreviewService>()
                .CacheBy(InstanceScope.Singleton);

            // The unit of work processor is not cached, so each resolution gets its own instance.
            ForRequestedType<IUnitOfWorkProcessor>()
                .TheDefaultIsConcreteType<UnitOfWorkProcessor>();
        }
    }
}
