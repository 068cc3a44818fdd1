namespace DSPcore.lib
{
    /// <summary>A D-stack sub-model (1-based, as DataStruct.tag_dev.SubModel): its name and amp modules (two channels each).</summary>
    public class DstackModel
    {
        public static readonly string[] Names = { "D-stack 2ch", "D-stack 4ch", "D-stack 8ch" };

        public string Name = "";
        public int OutputAMP;

        public DstackModel(byte SubModel)
        {
            if (SubModel < 1 || SubModel > Names.Length) { return; }
            Name = Names[SubModel - 1];
            OutputAMP = 1 << (SubModel - 1);
        }
    }
}
