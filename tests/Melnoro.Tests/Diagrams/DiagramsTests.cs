using System.Linq;
using Diagrams;
using Xunit;

namespace Melnoro.Tests.Diagrams
{
    public class DiagramsTests
    {
        [Fact]
        public void PowerDiagramFollowsPAndQ()
        {
            var p = new Measure(MeasureType.P) { Value = 3 };
            var q = new Measure(MeasureType.Q) { Value = 4 };
            using (var calc = new global::Diagrams.SPower.Calculator(new IMeasure[] { p, q }))
            {
                Assert.Equal(5, calc.S, 6);
                Assert.Equal(-53.130102, calc.SAngle, 5);

                int raised = 0;
                calc.Calculated += (s, e) => raised++;
                q.Value = -4; // capacitive: the angle turns positive
                Assert.Equal(1, raised);
                Assert.Equal(53.130102, calc.SAngle, 5);

                p.Value = 0;
                q.Value = 0; // 0/0: angle 0, not NaN
                Assert.Equal(0, calc.SAngle);
            }
        }

        [Fact]
        public void PhasorDiagramGivesVoltagesAnglesAndCurrentFactors()
        {
            var m = new[] { MeasureType.Ua, MeasureType.Pa, MeasureType.Qa, MeasureType.Pb, MeasureType.Qb,
                MeasureType.Ia, MeasureType.Ib, MeasureType.Ic }.ToDictionary(t => t, t => new Measure(t));
            m[MeasureType.Ua].Value = 230;
            m[MeasureType.Pa].Value = 1; m[MeasureType.Qa].Value = 1;
            m[MeasureType.Pb].Value = 0; m[MeasureType.Qb].Value = 2;
            m[MeasureType.Ia].Value = 10; m[MeasureType.Ib].Value = 5;
            using (var calc = new global::Diagrams.Phasor.Calculator(m.Values.Cast<IMeasure>().Concat(new IMeasure[] { null })))
            {
                Assert.Equal(230, calc.Ua);
                Assert.Equal(0, calc.Ub); // no measure reads as 0
                Assert.Equal(45, calc.IaAngle, 6);
                Assert.Equal(90, calc.IbAngle);
                Assert.Equal(-90, calc.IcAngle);
                Assert.Equal(new[] { 1, 0.5, 0 }, new[] { calc.IaFactor, calc.IbFactor, calc.IcFactor });

                IMeasure changed = null;
                calc.Calculated += (s, e) => changed = e.ChangedMeasure;
                m[MeasureType.Ic].Value = 20;
                Assert.Same(m[MeasureType.Ic], changed);
                Assert.Equal(new[] { 0.5, 0.25, 1 }, new[] { calc.IaFactor, calc.IbFactor, calc.IcFactor });
            }
        }
    }
}
