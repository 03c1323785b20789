// Stand-in for Stimulsoft Reports.Net (StiReport, its dictionary, databases and export), which is a licensed
// product that can't be had here. A report template is really loaded from its file, and variables and data
// sources can be set; rendering and exporting need the real engine, so they throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using Stimulsoft.Report.Dictionary;
using Stimulsoft.Report.Export;

namespace Stimulsoft.Base
{
    public static class StiLicense
    {
        /// <summary>授权注册码；保存调用方给的值，本替身不校验也不放行任何授权</summary>
        public static string Key { get; set; }
    }
}

namespace Stimulsoft.Report
{
    public class StiReport
    {
        public StiReport()
        {
            Dictionary = new StiDictionary();
        }

        public string ReportName { get; set; }
        public StiDictionary Dictionary { get; private set; }
        /// <summary>已加载的报表模板（.mrt）内容</summary>
        public string ReportFile { get; private set; }

        public void Load(string path)
        {
            ReportFile = File.ReadAllText(path);
        }

        public void Render()
        {
            throw new NotSupportedException("Stimulsoft report engine is not available");
        }

        public void ExportDocument(StiExportFormat format, Stream stream, StiExportSettings settings)
        {
            throw new NotSupportedException("Stimulsoft report engine is not available");
        }
    }

    public enum StiExportFormat
    {
        Pdf,
        Html,
        Ppt2007,
    }
}

namespace Stimulsoft.Report.Dictionary
{
    public class StiDictionary
    {
        public List<StiDatabase> Databases { get; } = new List<StiDatabase>();
        public List<StiVariable> Variables { get; } = new List<StiVariable>();
    }

    public abstract class StiDatabase
    {
        protected StiDatabase(string name)
        {
            Name = name;
        }
        public string Name { get; set; }
    }

    /// <summary>Oracle 数据源：名称与连接串</summary>
    public class StiOracleDatabase : StiDatabase
    {
        public StiOracleDatabase(string name, string connectionString) : base(name)
        {
            ConnectionString = connectionString;
        }
        public string ConnectionString { get; set; }
    }

    /// <summary>JSON 数据源：名称与 JSON 文件路径</summary>
    public class StiJsonDatabase : StiDatabase
    {
        public StiJsonDatabase(string name, string pathData) : base(name)
        {
            PathData = pathData;
        }
        public string PathData { get; set; }
    }

    public class StiVariable
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

namespace Stimulsoft.Report.Export
{
    public abstract class StiExportSettings
    {
    }

    public class StiPpt2007ExportSettings : StiExportSettings
    {
    }
}
