// Namespaces the scripts import without using anything from them.
namespace ManageGUI { }
namespace DS_Classes { }
namespace PlayerModel { }
