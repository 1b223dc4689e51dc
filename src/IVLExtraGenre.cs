using System.Collections;
using System.Collections.Generic;

/**
 * 
 * エクストラシーズン・ジャンルインターフェース
 * 
 */
public interface IVLExtraGenre : IComparer<VLExtraSelectStoryDto>
{
    /**
     * 対象のシナリオが該当するものか判定
     */
    bool IsExtract(VLExtraSelectStoryDto storyDto);
}
