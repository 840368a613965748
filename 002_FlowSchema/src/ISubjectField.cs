using System.ComponentModel;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Schema
{
    /// <summary>
    /// Represents a SubjectField contract that can be used to ensure access to SubjectFields within 
    /// limited contexts.  Normally access to SubjectFields is restricted to using TypeSubjectField and
    /// SubjectField, but these may be excessive for certain situations.  For example, the import wizard
    /// has to match source data columns (both flow DB and delimited data source) to the selected 
    /// target SubjectField to ensure shared access to source and target columns.
    /// </summary>
    
    public interface ISubjectField : INotifyPropertyChanging, INotifyPropertyChanged
    {
        string SubjectFieldDisplayName { get; set; }

        string SubjectFieldDesc { get; }

        FieldDataType SubjectFieldDataType { get; set; }

        bool IsKeyField { get; set; }

        bool IsRequiredField { get; set; }

        bool IsScanKeyField { get; set; }

        bool IsProminentField { get; set; }

        bool IsSearchableField { get; set; }

        ISubjectField Clone();
    }
}
