/*
 * UDP port numbers: two CPU ports, eleven channel ports from 53248 to 53256, and four view ports
 * starting at 53312.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum UDPPort : uint
    {
        CPU = 50000,
        CPU1 = 50001,
        Video0 = 53248,
        Video1 = 53249,
        AnalogAudio = 53250,
        DigitalAudio = 53251,
        RS232 = 53252,
        USBDat = 53253,
        USBAux = 53254,
        Preview = 53255,
        ACK = 53256,
        VideoView0 = 53312,
        VideoView1 = 53313,
        VideoView2 = 53314,
        VideoView3 = 53315,
        /// <summary>
        /// AudioView0 to 3 reuse the numbers of VideoView0 to 3, so converting one of these numbers
        /// back to a name cannot tell video from audio.
        /// </summary>
        AudioView0 = 53312,
        AudioView1 = 53313,
        AudioView2 = 53314,
        AudioView3 = 53315
    }
}
