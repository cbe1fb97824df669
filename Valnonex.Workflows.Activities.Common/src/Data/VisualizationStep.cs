/*
 * Value-type step with a position, an id and a label. ToString gives "3: Approve" for Position 3
 * and label "Approve".
 */
using System;


namespace Valnonex.Workflows.Activities.Common.Data
{
    public struct VisualizationStep
    {
        public string DisplayString { get; set; }
        public Guid Id { get; set; }
        public int Position { get; set; }

        public override string ToString() => $"{this.Position}: {this.DisplayString}";
    }
}
