namespace Sony.SDScanUtility
{
    /// <summary>
    /// Custom-command numbers of the drives A: to Z:; the GUI sends 128 plus the letter's position
    /// (ServiceIF.CnvDriveNumber), so A: is 129.
    /// </summary>
    public class DriveInfo
    {
        public const int DriveNo1 = 129;
        public const int DriveNo2 = 130;
        public const int DriveNo3 = 131;
        public const int DriveNo4 = 132;
        public const int DriveNo5 = 133;
        public const int DriveNo6 = 134;
        public const int DriveNo7 = 135;
        public const int DriveNo8 = 136;
        public const int DriveNo9 = 137;
        public const int DriveNo10 = 138;
        public const int DriveNo11 = 139;
        public const int DriveNo12 = 140;
        public const int DriveNo13 = 141;
        public const int DriveNo14 = 142;
        public const int DriveNo15 = 143;
        public const int DriveNo16 = 144;
        public const int DriveNo17 = 145;
        public const int DriveNo18 = 146;
        public const int DriveNo19 = 147;
        public const int DriveNo20 = 148;
        public const int DriveNo21 = 149;
        public const int DriveNo22 = 150;
        public const int DriveNo23 = 151;
        public const int DriveNo24 = 152;
        public const int DriveNo25 = 153;
        public const int DriveNo26 = 154;
    }
}
