// Client-side presentation for manual gold transfer. It receives only the public
// server state and never infers ownership, recipient identity, or gift authority.
public static class IceManualGiftText
{
    /// <summary>
    /// L picks one of six literal translations by exact, case-sensitive match on
    /// IceLocalization.Locale, so a regional tag such as "es-MX" or "zh-Hans" falls through to the
    /// English text.
    /// </summary>
    static string L(string en, string es, string fr, string ja, string ko, string zh)
    {
        switch (IceLocalization.Locale)
        {
            case "es": return es; case "fr": return fr; case "ja": return ja;
            case "ko": return ko; case "zh-Hant": return zh; default: return en;
        }
    }

    /// <summary>
    /// Unlike Reason, the title does not depend on any state and is localized on every read.
    /// </summary>
    public static string Title { get {
        return L("Independent gold transfer", "Transferencia independiente", "Transfert indépendant", "個別のゴールド贈与", "독립 골드 선물", "單獨金幣贈送"); } }
    /// <summary>
    /// Precedence is fixed: the receiver hold wins over everything, then the four terminal state
    /// strings in order, and only after that the reason code; a completed state with receiverHold
    /// set still shows the waiting-in-lobby text.
    /// </summary>
    public static string Reason(IceManualGiftState s)
    {
        if (s.receiverHold) return L("Your gold is retained. Waiting in the lobby to receive this batch.", "Tu oro se conserva. Esperando este lote en el vestíbulo.", "Votre or est conservé. Attente du lot dans le salon.", "自分のゴールドを保持し、ロビーで受取を待っています。", "내 골드를 보존하고 로비에서 이번 수령을 기다립니다.", "自己的金幣保留，正在大廳等待本批贈送完成。");
        // State strings are compared exactly, so "Completed" or " self" is not recognised here and
        // falls through to the reason code.
        if (s.state == "self") return L("Your gold was retained.", "Tu oro se conservó.", "Votre or a été conservé.", "自分のゴールドを保持しました。", "내 골드를 보존했습니다.", "自己的金幣已保留。");
        if (s.state == "completed") return L("Transfer confirmed. Returning to your saved task.", "Transferencia confirmada. Reanudando la tarea.", "Transfert confirmé. Reprise de la tâche.", "贈与を確認しました。保存したタスクに戻ります。", "선물이 확인되었습니다. 저장된 작업으로 돌아갑니다.", "贈送已確認，返回原本的任務。");
        if (s.state == "cancelled") return L("Cancelled. Confirmed transfers are retained.", "Cancelado. Se conservan las transferencias confirmadas.", "Annulé. Les transferts confirmés sont conservés.", "キャンセルしました。確認済みの贈与は保持されます。", "취소했습니다. 확인된 선물은 유지됩니다.", "已取消，已確認的贈送仍保留。");
        if (s.state == "expired") return L("Today's task expired. Review before starting a new transfer.", "La tarea de hoy expiró. Revisa antes de otra transferencia.", "La tâche du jour a expiré. Vérifiez avant un nouveau transfert.", "本日のタスクは期限切れです。新しい贈与前に確認してください。", "오늘 작업이 만료되었습니다. 다시 시작하기 전에 확인하세요.", "本日任務已到期，請確認後再發起新的贈送。");
        // The reason is trimmed and upper-cased first, so " friend_pending " selects the
        // FRIEND_PENDING text; a null reason becomes an empty string and reaches the default
        // message.
        switch (IceTradeIdentityPolicy.Reason(s.reason))
        {
            // The four identity codes are the same set IceTradeIdentityPolicy.IsIdentityGiftStop
            // tests; their text comes from the trade panel's rule-text keys instead of the local
            // six-language table.
            case "IDENTITY_REQUIRED": return IceTradePanel.RuleText("TradeGiftIdentityRequired");
            case "IDENTITY_PENDING": return IceTradePanel.RuleText("TradeGiftIdentityPending");
            case "IDENTITY_REJECTED": return IceTradePanel.RuleText("TradeGiftIdentityRejected");
            case "IDENTITY_REVOKED": return IceTradePanel.RuleText("TradeGiftIdentityRevoked");
            case "READY": return L("Sending with the server's current limits.", "Enviando según los límites actuales.", "Envoi selon les limites actuelles du serveur.", "現在のサーバー上限に従って贈与しています。", "현재 서버 한도에 따라 선물 중입니다.", "依照伺服器目前限制進行贈送。");
            case "FRIEND_REQUIRED": return L("Sending a friend request.", "Enviando solicitud de amistad.", "Envoi d'une demande d'ami.", "フレンド申請を送信しています。", "친구 요청을 보내고 있습니다.", "正在發送好友申請。");
            case "FRIEND_PENDING": return L("Waiting for the recipient to accept your friend request.", "Esperando que el destinatario acepte la amistad.", "En attente de l'acceptation du destinataire.", "相手のフレンド申請承認を待っています。", "상대방의 친구 요청 수락을 기다립니다.", "等待對方接受好友申請。");
            case "FRIEND_AGE": return L("Waiting for the required friendship duration.", "Esperando la antigüedad de amistad requerida.", "En attente de la durée d'amitié requise.", "必要なフレンド期間を待っています。", "필요한 친구 기간을 기다립니다.", "等待達到好友時間門檻。");
            case "RECIPIENT_IN_BATTLE": return L("Recipient is in a battle. Waiting in the lobby.", "El destinatario está en combate. Esperando.", "Le destinataire est en combat. En attente.", "相手は対戦中です。ロビーで待機します。", "상대방이 대전 중입니다. 로비에서 기다립니다.", "對方正在對局，於大廳等待。");
            // Three distinct refusal codes share one message stating that no further gift is sent.
            case "FRIEND_REJECTED": case "REQUEST_REFUSED": case "FRIEND_BLOCKED":
                return L("Friendship was not accepted. No further gift will be sent.", "Amistad no aceptada. No se enviarán más regalos.", "Amitié non acceptée. Aucun autre don ne sera envoyé.", "フレンド申請が許可されませんでした。これ以上贈与しません。", "친구 요청이 승인되지 않았습니다. 추가 선물을 보내지 않습니다.", "好友申請未獲接受，不再繼續贈送。");
            case "LEVEL_REQUIRED": return L("The sender or recipient does not meet the gift level requirement.", "El emisor o destinatario no cumple el nivel requerido.", "Le niveau de l'expéditeur ou du destinataire est insuffisant.", "送り手または受取人が必要レベルに達していません。", "보내는 사람 또는 받는 사람의 레벨이 부족합니다.", "贈送方或接收方未達到贈送等級要求。");
            // Disabled gifting and an unavailable recipient are deliberately merged into one
            // message that does not say which applies.
            case "GIFT_DISABLED": case "RECIPIENT_UNAVAILABLE": return L("Gifting or this recipient is currently unavailable.", "Los regalos o este destinatario no están disponibles.", "Les dons ou ce destinataire sont indisponibles.", "贈与機能または受取人を現在利用できません。", "선물 기능 또는 받는 사람이 현재 이용 불가합니다.", "目前無法贈送或接收人無法使用。");
            // Any unlisted code, including empty, lands here with the task-limit message rather
            // than an error.
            default: return L("No more eligible gold can be sent within this task's limits.", "No se puede enviar más oro dentro de los límites de esta tarea.", "Aucun autre or ne peut être envoyé dans les limites de cette tâche.", "このタスクの上限内で贈与可能なゴールドはありません。", "이 작업 한도 내에서 더 보낼 수 있는 골드가 없습니다.", "本次限制內已無可繼續贈送的金幣。");
        }
    }
}
