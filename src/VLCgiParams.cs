/**
 * 
 * Cgiパラメータ
 * 
 */
public enum VLCgiParams : int
{
    /// <summary>
    /// Members are numbered from 0 in declaration order, so inserting or reordering here shifts the
    /// value of every later member.
    /// </summary>
    maintenance_flag, //メンテナンスフラグ
    update_flag, //アップデートフラグ
    ada,	//アプリ種別
    appver,	//モバイルアプリバージョン
    dlap_uid, //DLAP_UID
    main_id, //メインID
    sub_id, //サブID
    apl_ver, //アプリバージョン
    mail_mag_flag, //メルマガフラグ
    chara_mail_flag, //キャラメールフラグ
    bgm_flag, //BGM ON/OFF
    banner_pattern_type, //未読許可パターン
    gstory_type_id, //自由プレイ区分
    tips_type, //TipsType
    page_no, //ページNO
    tips_action, //Tipsアクションパタン
    review_flag, //リビューフラグ
    close, //閉じる
    view_name, //画面名
    se_id, //SE id
    old_uid, //ゲームデータDLAP_UID
    scenario_id, //シナリオId
    scenario_name, //シナリオ名
    genre_id, //ジャンルId
    season_id, //シーズンId
    free_play_end_flag, //自由プレイ終了フラグ
    mail_mag, //メルマガ
    chara_mail, //キャラメール
    movie_file_name, //OP ムービーファイル名
    internal_web_view, //アプリ内webで開くフラグ
    external_link_url, //外部リンクURL
    privacy, //プライバシーポリシーダイアログ
    reg_mail, //受け取りアドレス
    subject, //件名
    body, //本文
    score, //点数
    branch_score, //分岐点数
    still_download, //スチール画像ダウンロード
    file_name, //ファイル名
    ver, //バージョン
    extra_season_id, //EXTRAシーズンID
    next_gstory_type_id, //次のシナリオ用自由プレイ区分
    next_scenario_id, //次のシナリオID
    next_scenario_name, //次のシナリオ名
    next_start_story_flag, //次のシナリオ用始まりストーリーフラグ
    next_scenario_season_id, //次のシナリオ用シーズンID
    next_scenario_score, //次のシナリオ用画面表示点数
    next_scenario_branch_score, //次のシナリオ用画面表示分岐点数
    first_name, //姓
    last_name, //名
    mail_address, //メール
    download_file_last_update, //ダウンロードファイル最終更新日時
    /**キャンペーン情報START*/
    campaign_display_flag, //キャンペーン表示フラグ
    pop_disp_span, // ポップアップアップ画面表示間隔
    /// <summary>
    /// Each campaign slot has image path, URL and text members in that order, and IVLLeadType picks
    /// one such triple.
    /// </summary>
    lead_img_path_1, //訴求バナー画像パス１
    lead_url_1, //訴求URL１
    lead_txt_1, //訴求文言１
    lead_img_path_2, //訴求バナー画像パス２
    lead_url_2, //訴求URL２
    lead_txt_2, //訴求文言２
    lead_img_path_3, // 訴求バナー画像パス３
    lead_url_3, //訴求URL３
    lead_txt_3, //訴求文言３
    lead_img_path_4, //訴求バナー画像パス４
    lead_url_4, //訴求URL４
    lead_txt_4, //訴求文言４
    lead_img_path_5, //訴求バナー画像パス５
    lead_url_5, //訴求URL５
    lead_txt_5, //訴求文言５
    lead_img_path_6, //訴求バナー画像パス６
    lead_url_6, //訴求URL６
    lead_txt_6, //訴求文言６
    lead_img_path_7, //訴求バナー画像パス7
    lead_url_7, //訴求URL７
    lead_txt_7, //訴求文言７
    lead_img_path_8, //訴求バナー画像パス８
    lead_url_8, //訴求URL８
    lead_txt_8, //訴求文言８
    /**キャンペーン情報END*/
    extra_flag, //エクストラメニュー表示フラグ
    chara, //比較キャラ
    season_chara_id, // 比較キャラシーズンID
    display_flag, //表示フラグ
    genre, //ジャンルID
    prologue_flag, //プロローグフラグ
    prologue_scenario_id, //プロローグシナリオID
    story, //ストーリー
    item_id, //アイテムId
    product_number, //品番
    payment_flag, //課金フラグ
    free_display_flag, //自由プレイ表示フラグ
    buy_flag, //購入フラグ
    end_product_number, //エンディング品番
    end_display_flag, //エンディング表示フラグ
    end_payment_flag, //エンディング用課金フラグ
    end_item_id, //エンディングアイテムID
    end_buy_flag, //購入フラグ
    end_tips_display_flag, //エンディングTips表示フラグ
    secret_product_number, //シークレット品番
    secret_display_flag, //シークレット表示フラグ
    secret_payment_flag, //シークレット用課金フラグ
    secret_item_id, //シークレットアイテムId
    secret_buy_flag, //購入フラグ
    secret_tips_display_flag, //シークレットTips表示フラグ
    banner, //シーズンバナー
    sort_number, //ソート番号
    ranking_sort, //ランキング並び替え順
    ranking_flag, //ランキング開閉フラグ
    display_mark_file_name, //表示マーク名
    /* Push通知に必要な */
    push_token, //プッシュ通知用トークンID
    device_name, //デバイス名
    os_ver, //OSバージョン
    r_d, //URL判別
    result, //ひらがな、カタカナ両方使っていれば1最初からひらがなだったら2最初からカタカナだったら3
    device_identifier_key,
    restore, //回復判定
    choice_answer, //選択回答（キャラメール）プロローグ面談
    /// <summary>
    /// Distinct from next_scenario_season_id even though both carry the same description.
    /// </summary>
    next_season_id, //次のシナリオ用シーズンID
    next_genre_id, //シナリオに記したジャンルID（cgi処理用、人間が見てもわからない。）
    next_free_play_flag, //次のシナリオ用自由プレイ区分
    clear_flag, //クリアフラグ
    scenario_play_end_flag, //完走フラグ
    one_end_clear_flag, //エンディング到達フラグ
    return_view_name, //他画面から戻る先
    secret_release_flag, //シークレット解禁フラグ
    secret_alert_flag, //シークレットアラート画面表示フラグ
    prologue_play_end_flag, //面談完了フラグ
    full_view_url, //FullView URL
    payment_action, //課金遷移アクションパタン
    res_action, //報酬画面アクションパタン
    res_type, //報酬獲得タイプ
    res_path, //報酬画像パス
    banner_release_flag, //バナー公開状態
    /// <summary>
    /// Appending new members after this one leaves all existing values unchanged.
    /// </summary>
    stack_traces, //スタックトレース
}
