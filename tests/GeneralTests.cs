/*
 * xUnit tests for the ZenraTra.General helpers: command-line parsing, time and size formatting,
 * splitting and rounding doubles, RTF building, graphs and trees, bounded recent-item heaps,
 * history lists, running programs, finding executables, a processor-driven delay, barriers and
 * exception wrappers, tracing and file utilities. Each test builds its objects from scratch and
 * checks them against values worked out by hand. Any process-wide state a test changes, such as
 * culture, trace listeners, PATH or the exception monitor, is put back in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Barrier = ZenraTra.General.Barrier;
using Xunit;
using ZenraTra.General;
using static FolderResize.Tests.TestSupport;

namespace FolderResize.Tests
{
    public class GeneralTests
    {
        [Fact]
        public void CmdParser_ReadsOptionsArgumentsAndRefusesMistakes()
        {
            CmdParser cp = new CmdParser();
            // Options are letters from "vn" given with - or /, and two arguments are allowed; case
            // is ignored, so 'V' finds -v.
            Assert.True(cp.Parse(new[] { "-v", "/n:33", "in.txt", "out.txt" }, "vn", 2));
            Assert.Equal(2, cp.OptionCount);
            Assert.True(cp.OptionPresent('V'));
            int iTail;
            // NumericTail reads the digits after the colon of /n:33.
            Assert.True(cp.Option('n').NumericTail(out iTail));
            Assert.Equal(33, iTail);
            Assert.Equal("out.txt", cp.GetArgument(1));
            // OrderBase is the argument's position among all the tokens: out.txt is the fourth, so
            // 3.
            Assert.Equal(3, cp.Argument(1).OrderBase);

            // Three refusals: a letter that is not in the list, the same letter twice in different
            // case, and more arguments than the limit of 1.
            Assert.False(cp.Parse(new[] { "-v", "-q" }, "v", 0));
            Assert.Equal("unknown options found", cp.ErrorMessage);
            Assert.False(cp.Parse(new[] { "-v", "-V" }, "v", 0));
            Assert.Contains("duplicate option", cp.ErrorMessage);
            Assert.False(cp.Parse(new[] { "a", "b" }, "", 1));
            Assert.Equal("too many arguments present", cp.ErrorMessage);

            // the marker and the option text are both normalized when case is ignored
            cp.TailMarker = 'x';
            // With x as the tail marker, "-axb" splits into an empty head and the tail b.
            Assert.True(cp.Parse(new[] { "-axb" }, "a", 0));
            Assert.Equal("b", cp.Option('a').Tail());
            Assert.Equal("", cp.Option('a').Head());
        }

        [Fact]
        public void TimeHelper_PrintsAndRoundsSpansAndDates()
        {
            CultureInfo ciSaved = Thread.CurrentThread.CurrentCulture;
            // en-US fixes the decimal point and the date layout, so the expected strings hold on
            // any machine.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                // 36 hours is 1.5 days, and 0.25 seconds prints without a leading zero.
                Assert.Equal("1.5 days", TimeHelper.PrettySpan(TimeSpan.FromHours(36)));
                Assert.Equal(".25 seconds", TimeHelper.PrettySpan(TimeSpan.FromSeconds(0.25)));
                // 0.001 per second times 3600 is 3.6 per hour; PrettySize counts 1000 to a kb and
                // PrettySizeBinary 1024.
                Assert.Equal("3.6 per hour", TimeHelper.PrettyRate(0.001, TimeHelper.EScale.Seconds));
                Assert.Equal("1.5kb", TimeHelper.PrettySize(1500));
                Assert.Equal("2kb", TimeHelper.PrettySizeBinary(2048));
                Assert.Equal("1/2/2020 3:04:05.678 PM", TimeHelper.FullTime(new DateTime(2020, 1, 2, 15, 4, 5, 678)));

                DateTime dt = new DateTime(2020, 1, 2, 10, 7, 40);
                // On a one-minute step 10:07:40 rounds up to 10:08 and down to 10:07, and a zero
                // step returns the time unchanged.
                Assert.Equal(new DateTime(2020, 1, 2, 10, 8, 0), TimeHelper.RoundTime(dt, TimeSpan.FromMinutes(1), true));
                Assert.Equal(new DateTime(2020, 1, 2, 10, 7, 0), TimeHelper.RoundTime(dt, TimeSpan.FromMinutes(1), false));
                Assert.Equal(dt, TimeHelper.RoundTime(dt, TimeSpan.Zero, true));
                // ScaleDate at Hours drops the minutes and seconds.
                Assert.Equal(new DateTime(2020, 1, 2, 10, 0, 0), TimeHelper.ScaleDate(dt, TimeHelper.EScale.Hours));
                // 30 hours floors to one day, and 1.02 days rounds up to two.
                Assert.Equal(TimeSpan.FromDays(1), TimeHelper.SpanFloor(TimeSpan.FromHours(30)));
                Assert.Equal(TimeSpan.FromDays(2), TimeHelper.SpanCeiling(TimeSpan.FromDays(1.02)));
                // 90 seconds falls on the minutes scale, and a zero count passed to UnitSpan
                // divides by zero.
                Assert.Equal(TimeHelper.EScale.Minutes, TimeHelper.GetScale(TimeSpan.FromSeconds(90)));
                Assert.Throws<DivideByZeroException>(() => TimeHelper.UnitSpan(TimeHelper.EScale.Hours, 0));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = ciSaved;
            }
        }

        [Fact]
        public void DoubleExplicit_SplitsAndRounds()
        {
            DoubleExplicit dx = new DoubleExplicit(-1234.5);
            // -1234.5 is -1.2345 times 10 cubed: exponent 3, and integer part -1 of the mantissa.
            Assert.Equal(3, dx.Exponent);
            Assert.Equal(-1.0, dx.Integer);
            Assert.Equal(-1234.5, (double)dx, 9);
            // Infinity comes back unchanged.
            Assert.Equal(double.PositiveInfinity, new DoubleExplicit(double.PositiveInfinity).Value);

            // halves go to the even neighbour, everything else to the nearest
            foreach (double[] ad in new[] { new[] { 2.5, 2 }, new[] { 3.5, 4 }, new[] { 3.2, 3 }, new[] { 2.7, 3 }, new[] { 9.6, 10 },
                new[] { -2.5, -2 }, new[] { -3.5, -4 }, new[] { -2.7, -3 }, new[] { -9.6, -10 } })
            {
                // Implicit conversion from double.
                DoubleExplicit dxr = ad[0];
                dxr.RoundEven();
                Assert.Equal(ad[1], dxr.Value, 9);
            }

            DoubleExplicit dxq = 1.6;
            // Round(4, ...) works in quarters: 1.6 goes down to 1.5 with false and up to 1.75 with
            // true.
            dxq.Round(4, false);
            Assert.Equal(1.5, dxq.Value, 9);
            dxq = 1.6;
            dxq.Round(4, true);
            Assert.Equal(1.75, dxq.Value, 9);
            // negative fractions step away from zero too, and carry into the integer
            dxq = -1.9;
            dxq.Round(4, false);
            Assert.Equal(-2.0, dxq.Value, 9);
            Assert.Equal(-2.0, dxq.Integer);
            // -2.3 with true moves to -2.5, the next quarter away from zero.
            dxq = -2.3;
            dxq.Round(4, true);
            Assert.Equal(-2.5, dxq.Value, 9);
            // a carry of the mantissa's fraction reaches its integer part
            dxq = 1.9;
            // Rounding 1.9 at quarters with false still gives 2.0.
            dxq.Round10(4, false);
            Assert.Equal(2.0, dxq.Value, 9);
            // A mantissa of 12 is refused by the setter with a plain Exception.
            Assert.Throws<Exception>(() => { dxq.Mantissa = 12.0; });
        }

        [Fact]
        public void RTFBuilder_ClosesOpenGroupsOnOutput()
        {
            RTFBuilder rtf = new RTFBuilder();
            // Bold is left open and the colour group closes after its text, so ToString adds the
            // closing \b0 before the final brace.
            rtf.Bold();
            rtf.Append("x");
            rtf.Color(RTFBuilder.EColor.Red);
            // Backslash and braces are escaped because they are RTF control characters.
            rtf.AppendEscaped(@"a\b{c}");
            string sRtf = rtf.ToString();
            Assert.StartsWith(@"{\rtf1\ansi {\colortbl;", sRtf);
            Assert.EndsWith(@"\b x{\cf6 a\\b\{c\}} \b0 }", sRtf);
            // ToString leaves the builder as it was, so a second call gives the same text.
            Assert.Equal(sRtf, rtf.ToString());

            // A Bold set between Mark and Unmark is closed at Unmark, before the earlier bold is
            // closed by ToString.
            rtf.Mark();
            rtf.Bold();
            rtf.Unmark();
            Assert.EndsWith(@"a\\b\{c\}\b \b0 } \b0 }", rtf.ToString());
            // Reset drops the body, leaving only the header that ends with the colour table.
            rtf.Reset();
            Assert.EndsWith(@";}}", rtf.ToString());
        }

        [Fact]
        public void TextHelpers_TruncateAndSplitNames()
        {
            char ch = Path.DirectorySeparatorChar;
            string sLong = string.Join(ch.ToString(), new[] { "", "a", "bb", "ccc", "ddd", "file.txt" });
            // At 20 characters the middle folders ccc and ddd give way to ..., while the root, the
            // first folders and the file name stay; at 40 the path fits unchanged, and null gives
            // an empty string.
            Assert.Equal(string.Join(ch.ToString(), new[] { "", "a", "bb", "...", "file.txt" }), TextHelpers.TruncatePath(sLong, 20));
            Assert.Equal(sLong, TextHelpers.TruncatePath(sLong, 40));
            Assert.Equal("", TextHelpers.TruncatePath(null, 10));

            // Runs of capitals stay together unless the second argument is true.
            Assert.Equal("File HTTPReader", StandardHelpers.SplitPascalCase("FileHTTPReader"));
            Assert.Equal("File H T T P Reader", StandardHelpers.SplitPascalCase("FileHTTPReader", true));
            Assert.True(StandardHelpers.StringsEqual("abc", "ABC"));
            Assert.True("Hello".Contains("ELL", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void MathUtilities_EqualIsRelativeAndSigned()
        {
            // Equality is relative: 1 and 1.0000005 are close, but values of opposite sign or a
            // hundredfold apart are not.
            Assert.True(MathUtilities.Equal(1.0, 1.0000005));
            Assert.False(MathUtilities.Equal(1.0, -1.0));
            Assert.False(MathUtilities.Equal(-1.0, -100.0));
            Assert.False(MathUtilities.Equal(1.0f, -1.0f));
            Assert.True(MathUtilities.Equal(100f, 100.00001f));
            // The cube root of 8 is 2, log base 2 of 8 is 3, 2 cubed is 8, and the standard normal
            // density at its mean is about 0.398942.
            Assert.Equal(2.0f, MathUtilities.NthRoot(8, 3), 4);
            Assert.Equal(3.0f, MathUtilities.ToLogDirect(8, 2), 4);
            Assert.Equal(8.0f, MathUtilities.ToExp(3, 2), 4);
            Assert.Equal(0.5, MathUtilities.Sigmoid(0), 9);
            Assert.Equal(0.398942, MathUtilities.NormalDist(0, 0, 1), 5);
        }

        [Fact]
        public void Dgraph_SortsTopologicallyAndFindsEdges()
        {
            using (Dgraph dg = new Dgraph())
            {
                List<Dgraph.Anchor> lstBorn = new List<Dgraph.Anchor>();
                // EntityBirthEvent fires for every vertex and edge created: three vertices and two
                // edges make five.
                dg.EntityBirthEvent += (s, anc) => lstBorn.Add(anc);
                Dgraph.Vertex a = new Dgraph.Vertex(dg), b = new Dgraph.Vertex(dg), c = new Dgraph.Vertex(dg);
                Dgraph.Edge ab = dg.EdgeAdd(a, b);
                dg.EdgeAdd(b, c);
                Assert.Same(ab, dg.EdgeExists(a, b));
                Assert.Null(dg.EdgeExists(a, c));
                Assert.Equal(5, lstBorn.Count);

                // Under the Children relation a vertex ranks after its children, so the leaf c
                // gets level 1 and a, above the longest chain, level 3.
                dg.TopologicalSort(Dgraph.ERelation.Children, false);
                // TopologicalComparer orders the vertices by that level.
                List<Dgraph.Vertex> lst = dg.ListOf<Dgraph.Vertex>(new Dgraph.TopologicalComparer());
                Assert.Equal(new[] { c, b, a }, lst);
                Assert.Equal(new[] { 1, 2, 3 }, lst.Select(v => v.TopLevel));

                // Disposing an edge removes it from the graph.
                ab.Dispose();
                Assert.Null(dg.EdgeExists(a, b));
                // A vertex cannot be made without a graph.
                Assert.Throws<ApplicationException>(() => new Dgraph.Vertex(null));
            }
        }

        private class Node : HTBase
        {
            public string Name;
            public Node(string sName, params Node[] anChildren)
            {
                Name = sName;
                foreach (Node n in anChildren)
                    Add(n);
            }
        }

        [Fact]
        public void HTBase_OrdersByChildCountAndWalksTheTree()
        {
            Node a = new Node("a", new Node("a1"), new Node("a2"));
            Node b = new Node("b");
            Node c = new Node("c", new Node("c1"));
            Node root = new Node("root", a, b, c);

            // Sort orders the children by child count: b has none, c one, a two.
            root.Children.Sort();
            Assert.Equal("b c a", string.Join(" ", root.Children.Cast<Node>().Select(n => n.Name)));
            // EnumerateFully lists each node after its children, in their sorted order, with the
            // root last.
            Assert.Equal("b c1 c a1 a2 a root", string.Join(" ", root.EnumerateFully().Cast<Node>().Select(n => n.Name)));

            // SearchParentally passes the path from the root to each node and returns the first
            // path the test accepts, or null if none is.
            List<Node> lstPath = HTBase.SearchParentally<Node>(root, l => l.Last().Name == "a2");
            Assert.Equal("root a a2", string.Join(" ", lstPath.Select(n => n.Name)));
            Assert.Null(HTBase.SearchParentally<Node>(root, l => l.Last().Name == "z"));

            // The deep clone has its own child list, so clearing it leaves root with its three
            // children.
            Node copy = root.Clone<Node>(true);
            copy.Children.Clear();
            Assert.Equal(3, root.ChildCount);
        }

        [Fact]
        public void IterSet_StepsLikeAnOdometer()
        {
            IterSet its = new IterSet();
            its.AddDim(0, 2, 1, 3);
            its.AddDim(3);
            // Init gives the starting index array; Next advances it like an odometer and returns
            // false after the last combination, and Linear turns the indices into a single count,
            // 0 through 5 for the six combinations.
            int[] ai = its.Init();
            List<int> lstLinear = new List<int>();
            while (its.Next(ref ai))
                lstLinear.Add(its.Linear());
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, lstLinear);
            Assert.Equal(new[] { 0, -1 }, its.Current());

            int[] aiWrong = new int[1];
            // An index array of the wrong length throws ApplicationException.
            Assert.Throws<ApplicationException>(() => its.Next(ref aiWrong));
        }

        /// <summary>
        /// Exposes the protected slot array so the test can see which items are still stored.
        /// </summary>
        private class SlotHeap<T> : RecentHeap<T>
        {
            public SlotHeap(int cLimit) : base(cLimit) { }
            public T[] Slots { get { return aitm; } }
        }

        [Fact]
        public void RecentHeaps_KeepTheNewestAndAverage()
        {
            SlotHeap<string> rh = new SlotHeap<string>(3);
            foreach (string s in new[] { "1", "2", "3", "4", "5" })
                rh.Add(s);
            // A limit of 3 keeps only the newest three of five adds, oldest first.
            Assert.Equal(new[] { "3", "4", "5" }, rh.Cast<string>());
            Assert.Equal("3", rh.Oldest(false));
            // Passing true removes the item returned: after Newest(true), 5 is gone from the slots
            // and Range reads 2.
            Assert.Equal("5", rh.Newest(true));
            Assert.Equal(2, rh.Range());
            Assert.DoesNotContain("5", rh.Slots);
            Assert.Equal("3", rh.Oldest(true));
            Assert.DoesNotContain("3", rh.Slots);

            // Adding while an enumerator is open makes its next MoveNext throw.
            IEnumerator en = rh.GetEnumerator();
            rh.Add("6");
            Assert.Throws<ApplicationException>(() => en.MoveNext());

            MovingAverage ma = new MovingAverage(3);
            foreach (float f in new[] { 1f, 2f, 3f, 4f })
                ma.Add(f);
            // The average of the last three of 1, 2, 3, 4 is (2+3+4)/3 = 3.
            Assert.Equal(3f, ma.Average());

            HistoryHeap<string> hh = new HistoryHeap<string>(3);
            foreach (string s in new[] { "a", "b", "a", "c", "d" })
                hh.Add(s);
            // HistoryHeap keeps unique items newest first: the repeated a moves up instead of
            // being added twice, and b falls off at the limit of 3.
            Assert.Equal(new[] { "d", "c", "a" }, hh.ToList());
            Assert.True(hh.Remove("c"));
            Assert.False(hh.Remove("z"));
            Assert.Equal(new[] { "d", "a" }, hh.ToList());
        }

        [Fact]
        public void HistoryLists_KeepRecentUniqueEntriesAndPrune()
        {
            string sDir = NewFolder();
            string sA = Path.Combine(sDir, "A.txt"), sB = Path.Combine(sDir, "b.txt");
            File.WriteAllText(sA, "a");
            FileHistoryList fhl = new FileHistoryList(2);
            fhl.Add(sA);
            fhl.Add(sB);
            // Paths compare without case, so a.TXT replaces A.txt and moves to the front, keeping
            // its own spelling.
            fhl.Add(Path.Combine(sDir, "a.TXT"));
            Assert.Equal(new[] { Path.Combine(sDir, "a.TXT"), sB }, fhl);
            // Adding A.txt and then c.txt drops entries beyond the limit of 2; Prune then removes
            // paths that do not exist, leaving A.txt, the only file written.
            fhl.Add(sA);
            fhl.Add(Path.Combine(sDir, "c.txt"));
            Assert.Equal(2, fhl.Count);
            fhl.Prune();
            Assert.Equal(new[] { sA }, fhl);

            FolderHistoryList fdl = new FolderHistoryList(new[] { sDir, Path.Combine(sDir, "gone"), sA });
            // Folder pruning keeps only existing folders, so the missing folder and the file path
            // are dropped.
            fdl.Prune();
            Assert.Equal(new[] { sDir }, fdl);
        }

        private enum EColour { Red, Green }

        [Fact]
        public void LinqAndGenericHelpers_AndInsensitiveComparers()
        {
            List<int> lst = new List<int> { 1, 2, 3, 4 };
            // Tally counts the matches; GetLast and RemoveLast work on the end of the list.
            Assert.Equal(2, lst.Tally(i => i % 2 == 0));
            Assert.Equal(4, lst.GetLast());
            lst.RemoveLast();
            Assert.Equal(3, lst.GetLast());
            Assert.Equal(new[] { "a", "b" }, new object[] { "a", "b" }.Convert<string>());
            // Convert<string> throws when any element is not a string.
            Assert.Throws<ApplicationException>(() => new object[] { "a", 1 }.Convert<string>());
            Dictionary<string, int> dict = new Dictionary<string, int> { { "x", 1 }, { "y", 2 }, { "z", 3 } };
            Assert.Equal(new[] { "y", "z" }, dict.FindAll(kv => kv.Value > 1).Select(kv => kv.Key));
            Assert.Throws<ArgumentNullException>(() => ((IEnumerable<int>)null).ForEach<int>(i => { }));

            Assert.Equal(EColour.Green, GenericHelpers.EnumFromString<EColour>("green"));
            // EnumFromString ignores case, and an unknown name gives the first value, Red.
            Assert.Equal(EColour.Red, GenericHelpers.EnumFromString<EColour>("blue"));
            Assert.Equal(new[] { "p", "q" }, GenericHelpers.Convert<string>(new ArrayList { "p", "q" }));
            // ArrayOf fills the array with three separate new objects.
            Assert.Equal(3, GenericHelpers.ArrayOf<object>(3).Distinct().Count());

            // Abc and ABC count as one entry under the case-insensitive comparer.
            HashSet<string> hs = new HashSet<string>(new StringInsensitiveComparer()) { "Abc", "ABC", "abd" };
            Assert.Equal(2, hs.Count);
            List<string> lstS = new List<string> { "b", "A", "c" };
            lstS.Sort(new StringInsensitiveComparer());
            Assert.Equal(new[] { "A", "b", "c" }, lstS);
            Assert.Contains('Q', new HashSet<char>(new[] { 'q' }, new CharInsensitiveComparer()));
        }

        private static BatchExecutor.BatchRunner RunAndWait(string sFile, string sArgs, List<string> lstLines)
        {
            using (ManualResetEvent mre = new ManualResetEvent(false))
            {
                // The lock guards the shared list against the output and error callbacks, and the
                // prefix records which stream each line came from.
                BatchExecutor.BatchRunner br = BatchExecutor.RunBatch(sFile, sArgs,
                    (sLine, bError) => { lock (lstLines) lstLines.Add((bError ? "err:" : "out:") + sLine); },
                    (s, e) => mre.Set());
                // The completion callback sets the event; the test fails if it has not fired
                // within 30 seconds.
                Assert.True(mre.WaitOne(TimeSpan.FromSeconds(30)));
                return br;
            }
        }

        [Fact]
        public void BatchExecutor_RunsAProgramAndReportsItsOutcome()
        {
            List<string> lstLines = new List<string>();
            BatchExecutor.BatchRunner br = RunAndWait("/bin/sh", "-c \"echo one; echo two 1>&2; exit 3\"", lstLines);
            Assert.Equal(3, br.ExitCode);
            Assert.Equal(BatchExecutor.BatchRunner.EState.CompletedWithError, br.State);
            // Lines from the two streams can arrive in either order, so they are sorted before
            // comparing.
            Assert.Equal(new[] { "err:two", "out:one" }, lstLines.OrderBy(s => s));

            br = RunAndWait("/bin/sh", "-c true", lstLines);
            Assert.Equal(BatchExecutor.BatchRunner.EState.Completed, br.State);

            // A program that does not exist also ends as CompletedWithError, with an error
            // message.
            br = RunAndWait(Path.Combine(NewFolder(), "missing"), "", lstLines);
            Assert.Equal(BatchExecutor.BatchRunner.EState.CompletedWithError, br.State);
            Assert.NotNull(br.ErrorMessage);
        }

        [Fact]
        public void ExecutableFinder_SearchesThePathWithItsExtensions()
        {
            // PATHEXT comes from the test command; PATH is read once, at the first search
            string sDir = NewFolder();
            File.WriteAllText(Path.Combine(sDir, "runme.BAT"), "");
            File.WriteAllText(Path.Combine(sDir, "tool.sh"), "");
            Environment.SetEnvironmentVariable("PATH", sDir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            Assert.Contains(sDir, ExecutableFinder.PathList);
            // GetFullPath adds an extension from PATHEXT to find runme.BAT, and ExistsOnPath also
            // accepts a name that already carries its extension.
            Assert.Equal(Path.Combine(sDir, "runme.BAT"), BatchExecutor.GetFullPath("runme"));
            Assert.True(BatchExecutor.ExistsOnPath("tool.sh"));
            Assert.False(BatchExecutor.ExistsOnPath("no-such-tool"));
            ExecutableFinder ef = new ExecutableFinder();
            Assert.Null(ef.Find("no-such-tool.sh"));
            File.WriteAllText(Path.Combine(sDir, "no-such-tool.sh"), "");
            // The first miss is cached, so creating the file changes nothing until UseCache is
            // turned off.
            Assert.Null(ef.Find("no-such-tool.sh"));
            ef.UseCache = false;
            Assert.Equal(Path.Combine(sDir, "no-such-tool.sh"), ef.Find("no-such-tool.sh"));
        }

        [Fact]
        public void ProcessorMonitor_AdjustsTheDelayOutsideTheDeadBand()
        {
            CPUUtilization cpu = new CPUUtilization();
            // -1 would mean the counter failed
            Assert.True(cpu.Percentage() >= 0);
            Assert.EndsWith("%", cpu.ToString());

            // a threshold below any reading makes every poll lengthen the delay; one above, shorten it
            ProcessorMonitor pmUp = new ProcessorMonitor(-100, TimeSpan.FromSeconds(1), 10, 100);
            // The starting delay of 55 ms is the midpoint of the 10 to 100 ms range.
            Assert.Equal(55, pmUp.CurrentDelayMs);
            // The first poll moves the delay, and an immediate second poll returns it unchanged.
            Assert.Equal(71, pmUp.Poll());
            Assert.Equal(71, pmUp.Poll());
            ProcessorMonitor pmDown = new ProcessorMonitor(1000, TimeSpan.FromSeconds(1), 50, 100);
            Assert.Equal(52, pmDown.Poll());

            ProcessorMonitor pm = new ProcessorMonitor();
            pm.Threshhold = 5;
            // Setters clamp: a threshold below the minimum becomes fThreshholdMinimum, a minimum
            // delay above the maximum becomes the maximum, and 60 poll seconds becomes 20.
            Assert.Equal(ProcessorMonitor.fThreshholdMinimum, pm.Threshhold);
            pm.MinimumDelayMs = 500;
            Assert.Equal(pm.MaximumDelayMs, pm.MinimumDelayMs);
            pm.PollCycleSeconds = 60;
            Assert.Equal(20, pm.PollCycleSeconds);
        }

        private class RecordingWrapper : ExceptionWrapperBase
        {
            public List<string> Boxes = new List<string>();
            /// <summary>
            /// MessageBox is overridden to record the caption and message instead of showing a box.
            /// </summary>
            public RecordingWrapper(Barrier[] abar) : base(abar, true, "Oops") { }
            public override void MessageBox(string sCaption)
            {
                Boxes.Add(sCaption + ": " + ExceptionMessage);
            }
        }

        [Fact]
        public void Barriers_GuardsDelegatorAndExceptionWrapper()
        {
            List<string> lstEvents = new List<string>();
            BracketBarrier bb = new BracketBarrier(() => lstEvents.Add("begin"), () => lstEvents.Add("end"));
            Barrier bar = new Barrier();
            using (new BarrierGuard(bb))
            {
                using (new BarrierGuardList(new List<Barrier> { bb, bar }))
                {
                    // Inside both guards bb has been forbidden twice.
                    Assert.Equal(2, bb.Count());
                    // AnyForbidden is true because the list guard has forbidden bar.
                    Assert.True(Barrier.AnyForbidden(bar, new Barrier()));
                }
                // Leaving the list guard frees bar, but bb stays forbidden under the outer guard;
                // the begin and end actions still run only once each.
                Assert.True(bar.Allowed);
                Assert.True(bb.Forbidden);
            }
            Assert.Equal(new[] { "begin", "end" }, lstEvents);
            bar.Allow(true);
            Assert.Equal(0, bar.Count());

            bool bBlocked = false;
            // PerformAction1 forbids the barriers while the action runs and returns its exception
            // instead of throwing it; bar is allowed again afterwards.
            Exception ex = Delegator.PerformAction1<int>(new Barrier[] { bar }, i => { bBlocked = bar.Forbidden; throw new InvalidOperationException("bad " + i); }, 7);
            Assert.True(bBlocked);
            Assert.Equal("bad 7", ex.Message);
            Assert.True(bar.Allowed);
            // Run returns null when the action throws nothing.
            Assert.Null(new Delegator.Actor2<int, int>((x, y) => { }).Run(1, 2));

            RecordingWrapper rw = new RecordingWrapper(new Barrier[] { bar });
            // RunFunction returns the function's value, and the function sees bar forbidden during
            // the call.
            Assert.Equal(5, rw.RunFunction(() => bar.Forbidden ? 5 : 0));
            Assert.True(rw.Success);
            Assert.Empty(rw.Boxes);
            rw.RunAction(() => { throw new ApplicationException("outer", new Exception("inner")); });
            Assert.False(rw.Success);
            // The caption is the wrapper's Oops, followed by the outer and inner messages.
            Assert.Equal(new[] { "Oops: outer (inner)" }, rw.Boxes);
            Assert.True(bar.Allowed);
            // a success after a failure reports no error
            rw.RunAction(() => { });
            Assert.True(rw.Success);
            Assert.Single(rw.Boxes);
        }

        [Fact]
        public void FormatableExceptions_FormatAndReachTheirMonitor()
        {
            List<string> lstSeen = new List<string>();
            FormatableMonitor fm = new FormatableMonitor();
            // A listener gets either a text message or, when that is null, the exception.
            fm.MonitorMessageEvent += (sMsg, fex) => lstSeen.Add(sMsg ?? "ex:" + fex.Message);
            FormatableException.Monitor = fm;
            try
            {
                FormatableException fe = new FormatableException(new IOException("disk"), "copy {0} failed", "a.txt");
                // The arguments fill the format, and the inner exception's message follows in
                // brackets.
                Assert.Equal("copy a.txt failed (disk)", fe.ExtractMessages());
                fm.Message("{0}-{1}", 1, 2);
                // A listener that throws stops neither Message nor the other listener.
                fm.MonitorMessageEvent += (sMsg, fex) => { throw new Exception("listener"); };
                fm.Message("still fine");
                // Creating the exception reached the monitor before the two messages did.
                Assert.Equal(new[] { "ex:copy a.txt failed", "1-2", "still fine" }, lstSeen);
                // A broken format string throws FormatException from Message.
                Assert.Throws<FormatException>(() => fm.Message("{0", 1));
            }
            finally
            {
                FormatableException.Monitor = null;
            }
            // HResultPublic returns the exception's own HResult.
            Assert.Equal(new FileNotFoundException().HResult, new FileNotFoundException().HResultPublic());
            Assert.Equal("a (b)", Delegator.ExtractMessages(new Exception("a", new Exception("b"))));
        }

        [Fact]
        public void TraceHelper_WritesToTheChosenTarget()
        {
            List<string> lstTrace = new List<string>();
            RecordingListener rl = new RecordingListener(lstTrace);
            Trace.Listeners.Add(rl);
            try
            {
                TraceHelper.Target = TraceHelper.ETarget.Trace;
                TraceHelper.TraceOutLine("line {0}", 1);
                TraceHelper.Target = TraceHelper.ETarget.None;
                TraceHelper.TraceOutLine("dropped");
                Assert.Contains("line 1", lstTrace);
                Assert.DoesNotContain("dropped", lstTrace);
                // Changing the target writes a notice line to Trace.
                Assert.Contains("TraceHelper: Tracing changing from Trace to None", lstTrace);
                TraceHelper.Target = TraceHelper.ETarget.Debug;
                TraceHelper.TraceOutLine("to debug");
                // Debug output also reaches Trace.Listeners, so the recording listener sees it.
                Assert.Contains("to debug", lstTrace);

                // A unique name keeps separate runs apart in the temp folder.
                string sName = "frt_" + Guid.NewGuid().ToString("N") + ".out";
                FileTracer.Activate(sName);
                // TraceOutString writes without a line end, so the two calls make one line.
                TraceHelper.TraceOutString("a{0}", "b");
                TraceHelper.TraceOutLine("c");
                // ReadWrite sharing allows the read even if the tracer still has the file open.
                using (FileStream fs = new FileStream(Path.Combine(Path.GetTempPath(), sName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(fs))
                    Assert.Equal("abc" + Environment.NewLine, sr.ReadToEnd());
            }
            finally
            {
                // The listener is removed and the target restored so later tests see normal
                // tracing.
                Trace.Listeners.Remove(rl);
                TraceHelper.Target = TraceHelper.ETarget.Trace;
            }
        }

        private class RecordingListener : TraceListener
        {
            private List<string> lst;
            public RecordingListener(List<string> lst) { this.lst = lst; }
            public override void Write(string message) { }
            /// <summary>
            /// Only whole lines are recorded; Write is ignored.
            /// </summary>
            public override void WriteLine(string message) { lst.Add(message); }
        }

        [Fact]
        public void FileUtilities_ComparesConvertsAndDeletesTrees()
        {
            string sBase = NewFolder();
            string sOld = Path.Combine(sBase, "old.txt"), sNew = Path.Combine(sBase, "sub", "new.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(sNew));
            File.WriteAllText(sOld, "o");
            File.WriteAllText(sNew, "n");
            // The old file is dated well back, so the comparison does not depend on timing.
            File.SetLastWriteTime(sOld, new DateTime(2001, 1, 1));
            Assert.Equal(File.GetLastWriteTime(sNew), FileUtilities.MostRecentModification(sNew));
            Assert.True(FileUtilities.IsFileNewer(sNew, sOld));
            Assert.False(FileUtilities.IsFileNewer(sOld, sNew));

            Assert.True(FileUtilities.IsSubFolder(sBase, sNew));
            // A relative path is not a sub-folder, and neither is a folder whose name only starts
            // with the base folder's name.
            Assert.False(FileUtilities.IsSubFolder(sBase, "relative"));
            Assert.False(FileUtilities.IsSubFolder(sBase, sBase + "x" + Path.DirectorySeparatorChar + "new.txt"));
            // ConvertPath keeps the part below the base folder and places it under the new root.
            Assert.Equal(Path.Combine("/out", "sub", "new.txt"), FileUtilities.ConvertPath(sNew, sBase, "/out"));
            Assert.Equal(new[] { Path.Combine(sBase, "sub") }, FileUtilities.GetDirectoryElements(sBase, true));
            Assert.False(FileUtilities.DirectoryEmpty(sBase));

            List<string> lstDeleted = new List<string>();
            // The callback runs before and after each deletion; only the after calls are recorded.
            FileUtilities.DeleteDirectory(sBase, (bBefore, s) => { if (!bBefore) lstDeleted.Add(Path.GetFileName(s)); });
            // a sub-folder is reported by its own call and again by its parent's
            Assert.Equal(new[] { "old.txt", "new.txt", "sub", "sub", Path.GetFileName(sBase) }, lstDeleted);
            Assert.True(FileUtilities.DirectoryEmpty(sBase));
        }
    }
}
