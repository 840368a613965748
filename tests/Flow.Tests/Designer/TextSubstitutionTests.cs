using System.Collections.Generic;
using Flow.Designer.Lib.Service;
using Xunit;

namespace Flow.Tests.Designer
{
    /// <summary>
    /// Text and QR items and image paths write subject and project fields as [Field Name]; a
    /// layout drawn for a subject shows their values.
    /// </summary>
    public class TextSubstitutionTests
    {
        [Fact]
        public void BracketedFieldNamesBecomeTheirValuesAndUnknownOnesStay()
        {
            var substitution = new TextSubstitution
            {
                Variables = new Dictionary<string, string>
                {
                    { "First Name", "Ann" },
                    { "Last Name", "Lee" },
                    { "Project.Name", "Spring 2024" },
                }
            };

            Assert.Equal(
                "Ann Lee, Ann - Spring 2024 [Grade]",
                substitution.Render("[First Name] [Last Name], [First Name] - [Project.Name] [Grade]"));
        }
    }
}
