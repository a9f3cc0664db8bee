/*
 * Message type codes stored in one byte each: requests named RQ pair with replies named ACK, which
 * SendAndReceive waits for by type. ConnectionManager.Send and StartClient do not transmit None,
 * code 0; Send reports it as sent at once, and StartClient only opens the link. Codes are explicit
 * and not in declaration order.
 */
namespace TurboCharger
{
    public enum TCMessageType : byte
    {
        None = 0,

        RQRegister = 1,
        ACKRegister = 2,

        RQPing = 3,
        ACKPing = 4,

        RQStartSendFile = 5,
        RQStartSendFileEnc = 24,
        ACKStartSendFile = 6,

        RQSendFileSegment = 7,
        ACKSendFileSegment = 8,
        RQSendFileSegmentFast = 9,

        RQNeedFile = 10,
        ACKNeedFile = 11,

        RQFileComplete = 12,
        ACKFileComplete = 13,

        RQVerifyCRC = 14,
        ACKVerifyCRC = 15,

        RQSendProfile = 16,

        RQRegRecommend = 17,
        RQRegRecommendEnc = 25,
        ACKRegRecommend = 18,

        RQAcceptRecommend = 19,
        ACKAcceptRecommend = 20,

        RQHasRecommend = 21,
        ACKHasRecommend = 22,

        RQIdontKnowYou = 23,

        RQShareFriend = 26,
        RQFileChanged = 27,
        ACKFileChanged = 28
        , RQSendFileSegment2 = 29, RQSendFileSegmentFast2 = 30
    }
}
