// Placeholder: the XNA stand-in applies no effect.
