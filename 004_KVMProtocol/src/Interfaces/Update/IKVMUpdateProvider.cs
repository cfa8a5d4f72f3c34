using KVM.Protocol.Update;
using System;

namespace KVM.Protocol.Interfaces.Update
{
    /// <summary>
    /// Just create a instance of this Object, 
    /// you will always get the a fappropritae KVM_Upate_Instance
    /// </summary>
    internal interface IKvmUpdateProvider
    {

        /// <summary>
        /// Creates the kvm update from our static filename.
        /// Will always return a instance of the correct update file type
        /// or null in case of any error
        /// </summary>
        /// <returns>The kvm update.</returns>
        BaseKvmUpdate CreateKvmUpdate();

        /// <summary>
        /// Creates the kvm update from a filename.
        /// Will always return a instance of the correct update file type
        /// or null in case of any error
        /// </summary>
        BaseKvmUpdate CreateKvmUpdate(string filename);
    }
}
