namespace IxviRen
{
    public partial class Detector
    {

    }
}
