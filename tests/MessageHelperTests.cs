/*
 * Checks the frame layout that MessageHelper.Pack builds and Unpack reads back. A frame is a
 * four-byte big-endian type, then a four-byte big-endian body length, then the JSON body in UTF-8.
 * A header-only frame and unpacking null are covered too.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RendaDex.Media.Serialization;
using Xunit;

namespace RendaDex.Media.Tests
{
    public class MessageHelperTests
    {
        [Fact]
        public void Pack_WritesBigEndianTypeAndLength_ThenJsonBody_AndUnpackReadsItBack()
        {
            var message = new Dictionary<string, string> { { "name", "播放器" } };
            byte[] frame = MessageHelper.Pack(601, message);

            // 601 is 0x0259, so its big-endian bytes are 0, 0, 0x02 and 0x59.
            Assert.Equal(new byte[] { 0, 0, 0x02, 0x59 }, new[] { frame[0], frame[1], frame[2], frame[3] });
            int length = (frame[4] << 24) | (frame[5] << 16) | (frame[6] << 8) | frame[7];
            // The length field counts only the body and leaves out the eight header bytes.
            Assert.Equal(frame.Length - 8, length);
            Assert.Contains("播放器", Encoding.UTF8.GetString(frame, 8, length));

            var back = MessageHelper.Unpack<Dictionary<string, string>>(frame, 8, length);
            Assert.Equal("播放器", back["name"]);
        }

        [Fact]
        public void Pack_WithoutMessage_IsHeaderOnlyWithZeroLength()
        {
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0, 0, 0, 0 }, MessageHelper.Pack(1));
            Assert.Null(MessageHelper.Unpack<Dictionary<string, string>>(null));
        }
    }
}
