/*
 * Exposes two commands that print the left or right side of a comparison. Each asks
 * saveSideToPdfOperation to produce a highlighted PDF for the side, logs whether that worked along
 * with the context and session ids, and passes the resulting file to the print service.
 */
namespace Lornetec.CompareTool.ComparisonDisplay
{
    using Lornetec.CompareRunner.Messages;
    using Lornetec.CompareTool.CustomControls;
    using Lornetec.ExceptionHandling;
    using Lornetec.WPF;

    public class PrintViewModel : LornetecViewModelBase
    {
        private readonly SaveSideToPdfOperation saveSideToPdfOperation;
        private readonly IPrintService printService;
        private readonly ComparisonWindowContext comparisonWindowContext;

        private readonly SafeCommand printLeftCommand;
        private readonly SafeCommand printRightCommand;

        public SafeCommand PrintLeftCommand => this.printLeftCommand;
        public SafeCommand PrintRightCommand => this.printRightCommand;

        public PrintViewModel(SaveSideToPdfOperation saveSideToPdfOperation, IPrintService printService, IWindowConfigurationProvider windowConfigurationProvider, ComparisonWindowContext comparisonWindowContext)
            : base(windowConfigurationProvider)
        {
            this.saveSideToPdfOperation = saveSideToPdfOperation;
            this.printService = printService;
            this.comparisonWindowContext = comparisonWindowContext;

            // canExecute always returns true, so both commands stay enabled.
            this.printLeftCommand = new SafeCommand(_ => this.PrintLeft(), _ => true);
            this.printRightCommand = new SafeCommand(_ => this.PrintRight(), _ => true);
        }

        /// <summary>
        /// The logging event is sent before the null check, so a failed save is still tracked with
        /// succeeded set to false. Only a non-null response reaches the synchronous Print, never
        /// PrintAsync.
        /// </summary>
        private void PrintSide(string side)
        {
            var response = this.saveSideToPdfOperation.RunHighlightForSide(side);
            var succeeded = response != null;
            var loggingDto = LoggingDtoBuilder.BuildForPrintSide(side, succeeded, this.comparisonWindowContext.Context.Id, this.comparisonWindowContext.Context.CompareSelectorSessionId);
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);

            if (response is null)
            {
                return;
            }

            var resultFilePath = response.ResultFilePath;
            this.printService.Print(resultFilePath);
        }

        private void PrintLeft() => PrintSide("Left");

        private void PrintRight() => PrintSide("Right");
    }
}
