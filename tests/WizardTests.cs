/*
 * Tests three parts of the wizard. The natural comparer must order template names and behave as a
 * consistent ordering. The wizard must keep moving by position after its steps are cleared and
 * rebuilt while the first step is current. TemplateHelpers.AddProgram must not add a program path
 * that the template already lists.
 */
using System.Collections.Generic;
using System.Linq;
using RalteVia;
using RalteVia.DataSources;
using VelviTecPro.Enums;
using VelviTecPro.Helpers;
using VelviTecPro.Models;
using Xunit;

namespace VelviTecPro.Tests
{
    public class WizardTests
    {
        [Fact]
        public void ChooserOrderSortsTemplateNamesAsAPersonWould()
        {
            // The names mix case, spacing and numbers with and without digits, so the expected
            // order depends on both case-insensitive matching and numeric comparison: main2 comes
            // before Main10.
            string[] files = { @"C:\T\Main10.qtt", @"C:\T\main2.qtt", @"C:\T\Main.qtt", @"C:\T\Bar.qtt", @"C:\T\Main1.qtt", @"C:\T\MAIN 3.qtt" };

            List<string> sorted = files.OrderBy(t => t, new NaturalComparer()).ToList();

            Assert.Equal(new[] { @"C:\T\Bar.qtt", @"C:\T\MAIN 3.qtt", @"C:\T\Main.qtt", @"C:\T\Main1.qtt", @"C:\T\main2.qtt", @"C:\T\Main10.qtt" }, sorted);
        }

        [Fact]
        public void NaturalComparerIsATotalOrder()
        {
            // The values cover null, empty, names that differ only by case or leading zeros, and
            // two numbers too large for ulong.
            string[] values = { null, "", "a", "A", "a1", "A2", "a01", "a1b", "a!", "T2", "T02", "t10", "T10.qtt", "File.qtt", "File1.qtt", "99999999999999999999", "100000000000000000000" };
            NaturalComparer cmp = new NaturalComparer();

            foreach (string a in values)
                foreach (string b in values)
                {
                    int ab = cmp.Compare(a, b);
                    // Swapping the arguments must flip the sign of the result.
                    Assert.True(System.Math.Sign(ab) == -System.Math.Sign(cmp.Compare(b, a)), a + " / " + b);
                    // A result of zero is allowed only for identical strings, so pairs like
                    // "a"/"A" and "a1"/"a01" must still get a strict order.
                    Assert.True((ab == 0) == (a == b), a + " / " + b);
                    // Checks transitivity over every triple: if a < b and b < c, then a < c.
                    foreach (string c in values)
                        if (ab < 0 && cmp.Compare(b, c) < 0)
                            Assert.True(cmp.Compare(a, c) < 0, a + " / " + b + " / " + c);
                }
            // Both numbers exceed the ulong range, so they have to be ordered by their digit runs;
            // 20 digits must sort before 21.
            Assert.True(cmp.Compare("99999999999999999999", "100000000000000000000") < 0);
        }

        [Fact]
        public void StepsMoveByPositionAfterTheChooserRebuildsThem()
        {
            QTPWizard wizard = new QTPWizard();
            wizard.WizardSteps.Add(new QTPWizardStep { StepType = WizardEnums.WizardStepType.ChooseTemplate });
            wizard.WizardSteps.Add(new QTPWizardStep { StepType = WizardEnums.WizardStepType.Finish });
            List<string> changed = new List<string>();
            wizard.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // What the chooser does on a selection, while its own step is current.
            wizard.WizardSteps.Clear();
            wizard.WizardSteps.Add(new QTPWizardStep { StepType = WizardEnums.WizardStepType.ChooseTemplate });
            wizard.WizardSteps.Add(new QTPWizardStep { StepType = WizardEnums.WizardStepType.Finish });
            QTPWizardStep prog = new QTPWizardStep { StepType = WizardEnums.WizardStepType.PROG, Program = new QTPProgram() };
            // Inserting at Count - 1 keeps Finish last, giving ChooseTemplate, PROG, SCS, Finish.
            wizard.WizardSteps.Insert(wizard.WizardSteps.Count - 1, prog);
            wizard.WizardSteps.Insert(wizard.WizardSteps.Count - 1, new QTPWizardStep { StepType = WizardEnums.WizardStepType.SCS, DataSource = new GenericDataSource() });

            Assert.Contains("CurrentStep", changed);
            Assert.Equal(WizardEnums.WizardStepType.ChooseTemplate, wizard.CurrentStep.StepType);
            // The first step has nothing before it, and the last call to MoveNext fails once
            // Finish is current.
            Assert.False(wizard.MovePrevious());
            Assert.True(wizard.MoveNext());
            Assert.Same(prog, wizard.CurrentStep);
            Assert.True(wizard.MoveNext());
            Assert.Equal(WizardEnums.WizardStepType.SCS, wizard.CurrentStep.StepType);
            Assert.True(wizard.MoveNext());
            Assert.False(wizard.MoveNext());
            Assert.Equal(WizardEnums.WizardStepType.Finish, wizard.CurrentStep.StepType);
            Assert.True(wizard.MovePrevious());
            // Stepping back from Finish at index 3 lands on SCS at index 2.
            Assert.Equal(2, wizard.CurrentStepIndex);
        }

        [Fact]
        public void AProgramReferencedAgainIsConfiguredOnce()
        {
            // Only this branch of the scan runs under Mono: reading a template (QTPTemplate holds
            // WPF types) or a new program (OpenQTPProgram names MessageBox) cannot.
            TemplateInfo info = new TemplateInfo();
            info.Programs.Add(new QTPProgram { ProgramFilePath = @"\Programs\POS.qtp" });

            // This path is the same string as the program already in the list, so no second entry
            // should appear.
            TemplateHelpers.AddProgram(info, @"\Programs\POS.qtp");

            Assert.Single(info.Programs);
        }
    }
}
