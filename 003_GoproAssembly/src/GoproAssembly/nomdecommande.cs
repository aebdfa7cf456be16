namespace GoproAssembly
{
    /// <summary>
    /// noms des commandes disponibles pour le gopro
    /// </summary>
    public enum nomdecommande
    {
        /// <summary>
        /// Values are explicit so each name keeps its number even if entries are reordered.
        /// </summary>
        Debvideo = 0,
        Finvideo = 1,
        CameraOn = 2,
        CameraOff = 3,
        PreviewOn = 4,
        PreviewOff = 5,
        P720_60 = 6,
        WXGA_120 = 7,
        SupprDer = 8,
        SupprTout = 9,
    }
}
