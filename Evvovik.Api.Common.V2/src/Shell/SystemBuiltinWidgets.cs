namespace Evvovik.Api.Common.V2.Shell
{
    /// <summary>
    /// Contains all keys of builtin widgets
    /// </summary>
    public class SystemBuiltinWidgets
    {
        /// <summary>
        /// Menu item for printing multiple images
        /// </summary>
        public static readonly string MultipleImagePrint = "MultipleImagePrint";

        /// <summary>
        /// Menu item for printing single images
        /// </summary>
        public static readonly string SingleImagePrint = "SingleImagePrint";

        /// <summary>
        /// Menu item for opening the transfer function editor
        /// </summary>
        public static readonly string OpenTransferFunctionEditor = "OpenTransferFunctionEditor";

        /// <summary>
        /// Menu item for opening the panorama region editor
        /// </summary>
        public static readonly string OpenPanoramaRegionEditor = "OpenPanoramaRegionEditor";

        /// <summary>
        /// Menu item for giving the user the control to write some of the underlying tokens that are required for the business logic manually
        /// </summary>
        public static readonly string TokenWriter = "TokenWriter";

        /// <summary>
        /// Menu item for toggling the position guide
        /// </summary>
        public static readonly string TogglePositionGuide = "TogglePositionGuide";

        /// <summary>
        /// Menu item for opening a media file
        /// </summary>
        public static readonly string OpenMedia = "OpenMedia";

        /// <summary>
        /// Menu item for opening the object browser, which can display all relevant objects from the VMS
        /// </summary>
        public static readonly string ObjectBrowser = "ObjectBrowser";

        /// <summary>
        /// Key of the built-in widget for changing the media frame type.
        /// </summary>
        public static readonly string ChangeMediaFrameType = "ChangeMediaFrameType";

        /// <summary>
        /// Key of the built-in widget for automatic layout.
        /// </summary>
        public static readonly string AutoLayout = "AutoLayout";

        /// <summary>
        /// Menu item for changing the view mode
        /// </summary>
        public static readonly string ChangeViewMode = "ChangeViewMode";

        /// <summary>
        /// Button for anonymizing the patient info in the print preview
        /// </summary>
        public static readonly string PrintPreview_AnonymizePatientInfo = "PrintPreview_AnonymizePatientInfo";

        /// <summary>
        /// Button for changing the printer settings in the print preview
        /// </summary>
        public static readonly string PrintPreview_PrinterSelection = "PrintPreview_PrinterSelection";

        /// <summary>
        /// Button for changing the printer settings in the print preview
        /// </summary>
        public static readonly string PrintPreview_PrinterSettings = "PrintPreview_PrinterSettings";

        /// <summary>
        /// Button for zooming in the print preview
        /// </summary>
        public static readonly string PrintPreview_ZoomIn = "PrintPreview_ZoomIn";

        /// <summary>
        /// Button for zooming out the print preview
        /// </summary>
        public static readonly string PrintPreview_ZoomOut = "PrintPreview_ZoomOut";

        /// <summary>
        /// Button for showing the images with their actual size in the print preview
        /// </summary>
        public static readonly string PrintPreview_ShowActualSize = "PrintPreview_ShowActualSize";

        /// <summary>
        /// Key of the print preview button that fits the page to its width.
        /// </summary>
        public static readonly string PrintPreview_FitToWidth = "PrintPreview_FitToWidth";

        /// <summary>
        /// Button for zooming the print preview
        /// </summary>
        public static readonly string PrintPreview_FitToWholePage = "PrintPreview_FitToWholePage";

        /// <summary>
        /// Button for opening a viewfilter
        /// </summary>
        public static readonly string ViewFilter_AddSharpen = "ViewFilter_AddSharpen";

        /// <summary>
        /// Button for opening a viewfilter
        /// </summary>
        public static readonly string ViewFilter_AddRelief = "ViewFilter_AddRelief";

        /// <summary>
        /// Button for opening a viewfilter
        /// </summary>
        public static readonly string ViewFilter_AddOptimizeContrast = "ViewFilter_AddOptimizeContrast";

        /// <summary>
        /// Button for opening a viewfilter
        /// </summary>
        public static readonly string ViewFilter_AddNoiseReduction = "ViewFilter_AddNoiseReduction";

        /// <summary>
        /// Button for opening a viewfilter
        /// </summary>
        public static readonly string ViewFilter_AddLowpass = "ViewFilter_AddLowpassFilter";

        /// <summary>
        /// Key of the button that resets the view filters.
        /// </summary>
        public static readonly string ViewFilter_Reset = "ViewFilter_Reset";
    }
}
