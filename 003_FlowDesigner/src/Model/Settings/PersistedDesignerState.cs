/*
 * Holds the designer's grid size, which starts at 50.
 */
namespace Flow.Designer.Model.Settings
{
    public class PersistedDesignerState
    {
        public double GridSize { get; set; }

        public PersistedDesignerState()
        {
            GridSize = 50;
        }
    }
}
