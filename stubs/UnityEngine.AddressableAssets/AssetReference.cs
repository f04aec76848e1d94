// Stand-in for Unity Addressables (absent here): AssetReference holding its key (the asset GUID).
namespace UnityEngine.AddressableAssets
{
    public partial class AssetReference
    {
        public AssetReference() { }
        public AssetReference(string guid) { AssetGUID = guid; }

        public string AssetGUID { get; set; } = "";
        public virtual object RuntimeKey => AssetGUID;
        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(AssetGUID);
    }
}
