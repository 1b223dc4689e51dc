/**
 * 
 * キャンペーン種類
 * 
 */
public interface IVLLeadType
{
    int Id { get; }
    /// <summary>
    /// These return VLCgiParams keys naming the image, URL and text fields, not the values
    /// themselves.
    /// </summary>
    VLCgiParams LeadImgPath { get; }
    VLCgiParams LeadUrl { get; }
    VLCgiParams LeadTxt { get; }
}
