using Flow.Controller;
using Flow.Controller.Catalog;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Controllers;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.LabOrders
{
    /// <summary>
    /// An option picked for a package's product in order entry (OrderEntryPanel's option box).
    /// </summary>
    [Collection("Schema")]
    public class OrderOptionTests
    {
        public OrderOptionTests()
        {
            WpfStandIns.Register();
        }

        [Fact]
        public void PickedOptionKeepsTheResourceUrlTheProjectReconnectsItByNotItsLabel()
        {
            FlowController fc = ControllerBed.Start();
            ControllerBed.Open(fc, ControllerBed.Find(fc, SchemaBed.NewProject("Options")));
            OrderEntryController orderEntry = new OrderEntryController { ProjectController = fc.ProjectController };
            OrderProductOption option = new OrderProductOption { NordaTiaOptionGroupPk = 5, NordaTiaOptionPk = 7 };

            // A PUD project's option: the panel hands on the option's resource URL.
            orderEntry.AddImageOption(option, "Lustre Coating With Texture", "Finish", "LUS-7");

            // ProjectController's PUD pass finds the option again by ResourceURL == Map once the
            // catalog's keys change; Map is an NVarChar(16) column.
            Assert.Equal("LUS-7", option.Map);
            Assert.Equal("Finish", option.OptionGroupLabel);
        }
    }
}
