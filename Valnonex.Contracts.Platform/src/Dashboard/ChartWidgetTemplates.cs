/*
 * Seven fixed Guids, one per chart kind, exposed as static readonly fields because C# allows no
 * Guid constants. Each value is created once, no later than the class's first use, and the same
 * instance is returned on every later read.
 */
using System;

namespace Valnonex.Contracts.Platform.Dashboard
{
    public static class ChartWidgetTemplates
    {
        public static readonly Guid PieChart = new Guid("956FB8C6-4C75-E411-6D82-BC5FF41A70C0");
        public static readonly Guid ColumnChart = new Guid("8387D203-4D75-E411-6D82-BC5FF41A70C0");
        public static readonly Guid BarChart = new Guid("29E00650-4D75-E411-6D82-BC5FF41A70C0");
        public static readonly Guid StackBarChart = new Guid("DE8D309B-4D75-E411-6D82-BC5FF41A70C0");
        public static readonly Guid AreaChart = new Guid("E44B5FA9-4D75-E411-6D82-BC5FF41A70C0");
        public static readonly Guid LineChart = new Guid("B6B9BAB5-4D75-E411-6D82-BC5FF41A70C0");
        public static readonly Guid StackColumnChart = new Guid("D39D2FBF-4D75-E411-6D82-BC5FF41A70C0");
    }
}
