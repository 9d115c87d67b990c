/*
 * Base for command handlers: it holds the shared array of byte areas, indexed by the DataArea
 * constants for parameter, data, result code, result data and sub-result.
 */
namespace Sony.SDScanUtility
{
    public abstract class CommandBase
    {
        public const int DataAreaCmdPram = 0;
        public const int DataAreaCmdData = 1;
        public const int DataAreaResultCode = 2;
        public const int DataAreaResultData = 3;
        public const int DataAreaResultDataSub = 4;

        protected byte[][] FileDataList;
        public CommandBase(byte[][] fileDataList)
        {
            this.FileDataList = fileDataList;

        }
    }
}
